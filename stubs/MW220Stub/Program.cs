// Stand-in for the MW-220 controller, not its firmware: it plays the controller's side of the
// serial protocol on standard input and output, which socat joins to a pseudo-terminal. State is
// kept in memory: 7 days x 24 alarm slots, a clock and the calibration byte. The clock runs with
// the machine's, plus a drift in seconds per day given as the first argument. Relay triggers are
// written to standard error.
using System.Globalization;
using System.Text;

static class Program
{
    // [device day 1..7, slot 1..24]: enable, duration, hour, minute.
    static readonly int[,,] slots = new int[7, 24, 4];
    static DateTime clockSetTo = DateTime.Now, clockSetAt = DateTime.Now;
    static double driftPerDay;
    static string calibration = "00000000";

    static void Main(string[] args)
    {
        if (args.Length > 0)
            driftPerDay = double.Parse(args[0], CultureInfo.InvariantCulture);

        var input = Console.OpenStandardInput();
        var output = Console.OpenStandardOutput();
        var received = new StringBuilder();
        int b;
        while ((b = input.ReadByte()) >= 0)
        {
            // A command runs from '%' to "**"; the slot write's trailing '\r' is skipped.
            if (b == '\r' || b == '\n') continue;
            received.Append((char)b);
            string text = received.ToString();
            if (!text.EndsWith("**")) continue;
            received.Clear();

            int start = text.LastIndexOf('%');
            if (start < 0) continue;
            string answer = Answer(text.Substring(start + 1, text.Length - start - 3));
            if (answer == null) continue;
            byte[] bytes = Encoding.ASCII.GetBytes(answer);
            output.Write(bytes, 0, bytes.Length);
            output.Flush();
        }
    }

    static DateTime Clock() =>
        clockSetTo.AddSeconds((DateTime.Now - clockSetAt).TotalSeconds * (1 + driftPerDay / 86400));

    /// <summary>
    /// The answer to one command without its '%' and "**", or null for no answer.
    /// </summary>
    static string Answer(string body)
    {
        if (body.Length < 5 || body.Substring(2, 3) != "001") return null;
        string data = body.Substring(5);
        try
        {
            switch (body.Substring(0, 2))
            {
                case "ZR" when data.Length == 3:
                {
                    int day = int.Parse(data.Substring(0, 1)) - 1, slot = int.Parse(data.Substring(1)) - 1;
                    return $"$ZR001{data}{slots[day, slot, 0]}{slots[day, slot, 1]:D2}{slots[day, slot, 2]:D2}{slots[day, slot, 3]:D2}**";
                }
                case "ZW" when data.Length == 10:
                {
                    int day = int.Parse(data.Substring(0, 1)) - 1, slot = int.Parse(data.Substring(1, 2)) - 1;
                    int[] values =
                    {
                        int.Parse(data.Substring(3, 1)), int.Parse(data.Substring(4, 2)),
                        int.Parse(data.Substring(6, 2)), int.Parse(data.Substring(8, 2))
                    };
                    for (int i = 0; i < 4; i++) slots[day, slot, i] = values[i];
                    return "$ZW001OK**";
                }
                case "DR" when data.Length == 14:
                    clockSetTo = DateTime.ParseExact(data.Substring(0, 12), "ddMMyyHHmmss", CultureInfo.InvariantCulture);
                    clockSetAt = DateTime.Now;
                    return "$DR001OK**";
                case "UR" when data.Length == 0:
                {
                    DateTime now = Clock();
                    int weekday = now.DayOfWeek == DayOfWeek.Sunday ? 7 : (int)now.DayOfWeek;
                    return $"$UR001{now.ToString("ddMMyyHHmmss", CultureInfo.InvariantCulture)}{weekday:D2}**";
                }
                case "DT" when data.Length == 2:
                    Console.Error.WriteLine($"MW-220 stand-in: relay on for {int.Parse(data)} s");
                    return "$DT001OK**";
                case "SC" when data.Length == 8 && data.All(c => c == '0' || c == '1'):
                    calibration = data;
                    return "$SC001OK**";
                case "SR" when data.Length == 0:
                    return $"%{calibration}**";
                case "OR" when data.Length == 0:
                    calibration = "00000000";
                    return "$OR001OK**";
            }
        }
        catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException)
        {
        }
        return null;
    }
}
