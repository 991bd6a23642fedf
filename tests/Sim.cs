using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Stubs;

namespace Tests
{
    /// <summary>
    /// Sets up the stand-in instrument the way each test's instrument answers.
    /// </summary>
    static class Sim
    {
        public static SimulatedInstrument Instrument(string model, string options = "")
        {
            SimulatedInstrument io = new SimulatedInstrument();
            io.Answer("*IDN?", "Maker," + model + ",SN0001,C.06.10");
            io.Answer("diag:info:opt?", "\"" + options + "\"");
            io.Answer("diag:latch:sel?", "none");
            return io;
        }

        /// <summary>
        /// The latch writes sent, as "name=value", each under the latch last selected.
        /// </summary>
        public static List<string> LatchWrites(SimulatedInstrument io)
        {
            List<string> writes = new List<string>();
            string selected = "";
            foreach (string command in io.Sent)
            {
                if (command.StartsWith("diag:latch:sel \"")) selected = command.Split('"')[1];
                else if (command.StartsWith("diag:latch:val ")) writes.Add(selected + "=" + command.Substring(15));
            }
            return writes;
        }

        /// <summary>
        /// Runs the action under a culture that writes and reads a decimal comma, then restores the culture.
        /// </summary>
        public static void WithDecimalComma(Action action)
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            comma.NumberFormat.NumberDecimalSeparator = ",";
            CultureInfo.CurrentCulture = comma;
            try { action(); }
            finally { CultureInfo.CurrentCulture = culture; }
        }

        public static List<string> Without(this List<string> sent, params string[] commands)
        {
            return sent.Where(command => !commands.Contains(command)).ToList();
        }
    }
}
