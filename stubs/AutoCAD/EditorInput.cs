// Stand-in for AutoCAD's command line (Autodesk.AutoCAD.EditorInput): prompts are written to
// standard output and answered from standard input; a point is typed as "x,y[,z]" in the
// current UCS, and an empty line or the end of input cancels.
using System;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus
    {
        Error = -5002,
        Cancel = -5002 + 1,
        None = 5000,
        OK = 5100
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message)
            : base(message)
        {
        }
    }

    public class PromptCornerOptions : PromptPointOptions
    {
        public PromptCornerOptions(string message, Point3d basePoint)
            : base(message)
        {
            BasePoint = basePoint;
        }

        public Point3d BasePoint { get; set; }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status)
        {
            Status = status;
        }

        public PromptStatus Status { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, Point3d value)
            : base(status)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class Editor
    {
        internal Editor()
        {
        }

        public Matrix3d CurrentUserCoordinateSystem { get; set; } = Matrix3d.Identity;

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Out.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
            Console.Out.Flush();
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                var line = Prompt(options.Message);
                if (string.IsNullOrEmpty(line))
                    return new PromptPointResult(PromptStatus.Cancel, Point3d.Origin);

                var numbers = line.Split(',').Select(text =>
                {
                    double number;
                    return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (double?)number : null;
                }).ToArray();
                if ((numbers.Length == 2 || numbers.Length == 3) && numbers.All(number => number.HasValue))
                    return new PromptPointResult(PromptStatus.OK, new Point3d(numbers[0].Value, numbers[1].Value, numbers.Length == 3 ? numbers[2].Value : 0));
                WriteMessage("\nInvalid point.");
            }
        }

        public PromptPointResult GetCorner(PromptCornerOptions options)
        {
            return GetPoint(options);
        }

        private string Prompt(string message)
        {
            WriteMessage(message);
            var line = Console.In.ReadLine();
            return line?.Trim();
        }
    }
}
