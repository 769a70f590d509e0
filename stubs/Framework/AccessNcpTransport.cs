// Stand-in for the NCP transport (NCPTransport) and the digitizer behind it, which can't be had here.
// The device answers from a samples file, named by the device id: each line is one DS-noise reading of one
// Ayalon, its number followed by its 48 real,imag pairs. Reads of an Ayalon take its lines in turn.
// Every command and answer goes to the communication dump, and to the console when verbose.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NCPTransport
{
    public class AccessNcpTransport
    {
        private readonly Dictionary<int, List<short[]>> _readings = new Dictionary<int, List<short[]>>();
        private readonly Dictionary<int, int> _nextReading = new Dictionary<int, int>();
        private readonly string _deviceId;
        private readonly bool _verbose;
        private readonly string _dumpFileName;

        public AccessNcpTransport(string deviceId, int generalPort, int unsolicitedPort, bool verbose, string dumpFileName)
        {
            _deviceId = deviceId;
            _verbose = verbose;
            _dumpFileName = dumpFileName;
            Dump($"Device {deviceId}, general port {generalPort}, unsolicited port {unsolicitedPort}");
        }

        public bool IsOpen { get; private set; }

        public bool Open()
        {
            if (!File.Exists(_deviceId))
            {
                Dump("Open failed: no device");
                return false;
            }
            foreach (string line in File.ReadLines(_deviceId).Where(l => l.Trim().Length > 0))
            {
                short[] values = line.Split(',').Select(short.Parse).ToArray();
                if (!_readings.ContainsKey(values[0]))
                    _readings[values[0]] = new List<short[]>();
                _readings[values[0]].Add(values.Skip(1).ToArray());
            }
            IsOpen = true;
            Dump("Opened");
            return true;
        }

        public void Close()
        {
            IsOpen = false;
            Dump("Closed");
        }

        // Sends a command to one Ayalon; its answer is that Ayalon's next reading, or null when it has none.
        public short[] Send(string command, int ayalon)
        {
            Dump("TX " + command);
            short[] answer = null;
            if (_readings.TryGetValue(ayalon, out List<short[]> readings))
            {
                _nextReading.TryGetValue(ayalon, out int next);
                answer = readings[next];
                _nextReading[ayalon] = (next + 1) % readings.Count;
            }
            Dump("RX " + (answer == null ? "no answer" : string.Join(",", answer)));
            return answer;
        }

        private void Dump(string line)
        {
            File.AppendAllText(_dumpFileName, line + Environment.NewLine);
            if (_verbose)
                Console.WriteLine(line);
        }
    }
}
