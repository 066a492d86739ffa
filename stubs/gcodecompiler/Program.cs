// Stand-in for gcodecompiler.exe, the external G-code interpreter that gcodecompilerDriver starts
// (not the product). Usage: gcodecompiler -ini <ini file> <G-code file>. It interprets the G-code
// for real and writes the lines the driver reads: specified in shared/gcodecompiler-standin.md.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

class Program
{
    static readonly CultureInfo invariant = CultureInfo.InvariantCulture;
    const string axisLetters = "XYZABC";

    int numberOfAxes = 3;
    double maxVelocityInMmPerSecond = 1;
    double[] position;
    bool relative;
    int motion;
    double feedRateInMmPerMinute;

    static int Main(string[] args)
    {
        Console.WriteLine("gcodecompiler stand-in");
        try
        {
            return new Program().run(args[1], args[2]);
        }
        catch (Exception exception)
        {
            Console.WriteLine("ERROR " + exception.Message);
            return 1;
        }
    }

    int run(string iniFileName, string gCodeFileName)
    {
        readIni(iniFileName);
        string[] lines;
        try
        {
            lines = File.ReadAllLines(gCodeFileName);
        }
        catch (Exception exception)
        {
            throw new Exception("cannot read " + gCodeFileName + ": " + exception.Message);
        }
        position = new double[numberOfAxes];
        Console.WriteLine("BEGIN MOTION ");
        Console.WriteLine("INITPOSITION " + format(position));
        for (int i = 0; i < lines.Length; i++)
        {
            Console.WriteLine("motion id " + (i + 1));
            try
            {
                if (!interpret(lines[i])) break;
            }
            catch (Exception exception)
            {
                throw new Exception(exception.Message + " on line " + (i + 1));
            }
        }
        return 0;
    }

    void readIni(string iniFileName)
    {
        string section = "";
        foreach (string line in File.ReadAllLines(iniFileName))
        {
            string text = line.Trim();
            if (text.StartsWith("[")) { section = text; continue; }
            if (section != "[TRAJ]") continue;
            string[] pair = text.Split(new[] { '=' }, 2);
            if (pair[0] == "AXES") numberOfAxes = int.Parse(pair[1], invariant);
            if (pair[0] == "MAX_VELOCITY") maxVelocityInMmPerSecond = double.Parse(pair[1], invariant);
        }
    }

    /// <summary>
    /// Interprets one block; returns false at the program end (M2, M30).
    /// </summary>
    bool interpret(string line)
    {
        line = Regex.Replace(line, @"\([^)]*\)", " ");
        int semicolon = line.IndexOf(';');
        if (semicolon >= 0) line = line.Substring(0, semicolon);

        var words = new Dictionary<char, double>();
        var codes = new List<string>();
        foreach (Match match in Regex.Matches(line.ToUpperInvariant(), @"([A-Z])\s*([-+]?[0-9]*\.?[0-9]+)|(\S)"))
        {
            if (match.Groups[3].Success) throw new Exception("unknown word " + match.Value);
            char letter = match.Groups[1].Value[0];
            double value = double.Parse(match.Groups[2].Value, invariant);
            if (letter == 'G' || letter == 'M') codes.Add(letter + value.ToString(invariant));
            else if ("NXYZABCFSPT".IndexOf(letter) >= 0) words[letter] = value;
            else throw new Exception("unknown word " + match.Value);
        }

        if (words.ContainsKey('F')) feedRateInMmPerMinute = words['F'];
        if (words.ContainsKey('S')) Console.WriteLine("SPINDLE SPEED " + format(words['S']));
        bool probe = false;
        bool end = false;
        foreach (string code in codes)
        {
            switch (code)
            {
                case "M6": Console.WriteLine("TOOLCHANGE " + format(value(words, 'T'))); break;
                case "M3": case "M4": Console.WriteLine("SPINDLE ON"); break;
                case "M5": Console.WriteLine("SPINDLE OFF"); break;
                case "M7": Console.WriteLine("MIST ON"); break;
                case "M8": Console.WriteLine("FLOOD ON"); break;
                case "M9": Console.WriteLine("MIST OFF"); Console.WriteLine("FLOOD OFF"); break;
                case "M62": Console.WriteLine("DOUT " + format(value(words, 'P')) + " 1"); break;
                case "M63": Console.WriteLine("DOUT " + format(value(words, 'P')) + " 0"); break;
                case "G4": Console.WriteLine("DELAY " + format(value(words, 'P'))); break;
                case "G0": motion = 0; break;
                case "G1": motion = 1; break;
                case "G38.2": probe = true; break;
                case "G90": relative = false; break;
                case "G91": relative = true; break;
                case "G17": case "G21": case "G94": break;
                case "M2": case "M30": end = true; break;
                default: throw new Exception("unknown word " + code);
            }
        }

        double[] target = (double[])position.Clone();
        bool hasAxisWord = false;
        for (int axis = 0; axis < numberOfAxes; axis++)
        {
            if (!words.ContainsKey(axisLetters[axis])) continue;
            hasAxisWord = true;
            target[axis] = (relative ? position[axis] : 0) + words[axisLetters[axis]];
        }
        if (probe)
        {
            if (feedRateInMmPerMinute <= 0) throw new Exception("G38.2 without feed rate");
            double[] distance = new double[numberOfAxes];
            for (int axis = 0; axis < numberOfAxes; axis++) distance[axis] = target[axis] - position[axis];
            Console.WriteLine("PROBE " + format(feedRateInMmPerMinute / 60) + " " + format(distance));
            position = target;
        }
        else if (hasAxisWord)
        {
            if (motion == 1 && feedRateInMmPerMinute <= 0) throw new Exception("G1 without feed rate");
            moveTo(target, motion == 0 ? maxVelocityInMmPerSecond : feedRateInMmPerMinute / 60);
        }
        return !end;
    }

    /// <summary>
    /// One position line per millisecond along the straight line, the last one the end point.
    /// </summary>
    void moveTo(double[] target, double velocityInMmPerSecond)
    {
        double length = 0;
        for (int axis = 0; axis < numberOfAxes; axis++) length += Math.Pow(target[axis] - position[axis], 2);
        int milliseconds = (int)Math.Ceiling(Math.Sqrt(length) / velocityInMmPerSecond * 1000);
        double[] point = new double[numberOfAxes];
        for (int millisecond = 1; millisecond <= milliseconds; millisecond++)
        {
            for (int axis = 0; axis < numberOfAxes; axis++)
                point[axis] = millisecond == milliseconds ? target[axis]
                    : position[axis] + (target[axis] - position[axis]) * millisecond / milliseconds;
            Console.WriteLine(format(point));
        }
        position = target;
    }

    static double value(Dictionary<char, double> words, char letter)
    {
        if (!words.ContainsKey(letter)) throw new Exception("missing " + letter + " word");
        return words[letter];
    }

    static string format(double number)
    {
        return number.ToString("0.######", invariant);
    }

    static string format(double[] numbers)
    {
        return string.Join(" ", Array.ConvertAll(numbers, format));
    }
}
