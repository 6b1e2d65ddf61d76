// Stand-in for the CAD host program and the parts of its .NET API that are called.
using System.Reflection;
using System.Xml.Linq;
using Bentley.DgnPlatformNET;
using Bentley.DgnPlatformNET.Elements;
using Bentley.GeometryNET;
using Bentley.MstnPlatformNET;

public static class Host
{
    static Dictionary<string, MethodInfo> keyins = new();
    static string status = " / ";

    public static void Main()
    {
        while (Console.ReadLine() is string line)
            Execute(line);
    }

    public static void Execute(string line)
    {
        var model = Session.Instance.GetActiveDgnModel();
        int count = model.Count;
        var words = line.Split(' ');
        var keyin = keyins.Keys.FirstOrDefault(key => (line + " ").StartsWith(key + " ", StringComparison.OrdinalIgnoreCase));
        if (line.StartsWith("mdl load "))
            Load(Assembly.LoadFrom(line[9..]));
        else if (line.StartsWith("xy="))
            DgnElementSetTool.Active?.OnDataButton(new() { Point = Point(line[3..]) });
        else if (line == "reset")
            DgnElementSetTool.Active?.OnResetButton(new());
        else if (words[0] is "line" or "linestring" or "shape")
        {
            Element element = words[0] == "line" ? new LineElement() : words[0] == "shape" ? new ShapeElement() : new LineStringElement();
            element.Points = words[1..].Select(Point).ToArray();
            element.AddToModel();
        }
        else if (keyin == null)
            Console.WriteLine("Unknown key-in: " + line);
        else
            keyins[keyin].Invoke(null, [line[keyin.Length..].Trim()]);
        string now = MessageCenter.Instance.StatusCommand + " / " + MessageCenter.Instance.StatusPrompt;
        if (now != status)
            Console.WriteLine(status = now);
        foreach (var element in model.Skip(count))
            Console.WriteLine("added " + element);
    }

    // Creates the add-in through its private constructor, runs it, reads its key-ins.
    static void Load(Assembly assembly)
    {
        var type = assembly.GetTypes().First(type => type.IsDefined(typeof(AddInAttribute)));
        ((AddIn)Activator.CreateInstance(type, BindingFlags.NonPublic | BindingFlags.Instance, null, [IntPtr.Zero], null)).Run([]);
        foreach (var handler in XDocument.Load(assembly.GetManifestResourceStream(type.GetCustomAttribute<AddInAttribute>().KeyinTree)).Descendants("KeyinHandler"))
        {
            string function = (string)handler.Attribute("Function");
            int dot = function.LastIndexOf('.');
            keyins[(string)handler.Attribute("Keyin")] = assembly.GetType(function[..dot]).GetMethod(function[(dot + 1)..]);
        }
    }

    static DPoint3d Point(string text)
    {
        var values = Array.ConvertAll(text.Split(','), double.Parse);
        return new(values[0], values[1], values[2]);
    }
}

namespace Bentley.MstnPlatformNET
{
    public class AddInAttribute : Attribute
    {
        public string MdlTaskID, KeyinTree;
    }

    public abstract class AddIn
    {
        /// <summary>
        /// The descriptor is ignored in this stub; MicroStation's AddIn keeps it to identify the
        /// loaded MDL application.
        /// </summary>
        protected AddIn(IntPtr mdlDesc)
        {
        }

        protected internal abstract int Run(string[] commandLine);
    }

    public class Session
    {
        public static Session Instance = new();
        DgnModel model = new();
        /// <summary>
        /// Each call returns a new, empty DgnFile in this stub, unlike MicroStation, which returns
        /// the design file open in the session.
        /// </summary>
        public DgnFile GetActiveDgnFile() => new();
        public DgnModel GetActiveDgnModel() => model;
    }

    public class MessageCenter
    {
        public static MessageCenter Instance = new();
        public string StatusCommand, StatusPrompt;
    }

    public static class AccuSnap
    {
        public static bool SnapEnabled;
    }

    public static class AccuDraw
    {
        public static bool Active;
    }
}

namespace Bentley.DgnPlatformNET.DgnSQL
{
    class Placeholder;
}

namespace Bentley.DgnPlatformNET
{
    public enum StatusInt { Success, Error }
    public enum MSElementType { Line, LineString, Shape, Text }
    public enum TextStyleProperty { MarginVJust }

    public class DgnFile;
    public class DgnModel : List<Element>;

    public class DgnTextStyle : Dictionary<TextStyleProperty, uint>
    {
        /// <summary>
        /// This stub ignores the file and returns an empty style, unlike MicroStation, which reads
        /// the active text style settings.
        /// </summary>
        public static DgnTextStyle GetSettings(DgnFile file) => new();
        public void SetProperty(TextStyleProperty property, uint value) => this[property] = value;
    }

    public class TextBlock(DgnTextStyle style, DgnModel model)
    {
        internal DgnTextStyle Style = style;
        internal DgnModel Model = model;
        internal DPoint3d Origin;
        internal string Text = "";
        public void SetUserOrigin(DPoint3d origin) => Origin = origin;
        public void AppendText(string text) => Text += text;
    }

    public class DgnButtonEvent
    {
        public DPoint3d Point;
    }

    public class ElementAgenda : List<Element>
    {
        public int GetCount() => Count;
        public Element GetFirst() => this[0];
    }

    public abstract class DgnElementSetTool
    {
        public static DgnElementSetTool Active;
        public ElementAgenda ElementAgenda = new();

        public void InstallTool()
        {
            Active = this;
            OnPostInstall();
            SetupAndPromptForNextAction();
        }

        protected void ExitTool()
        {
            Active = null;
            MessageCenter.Instance.StatusCommand = MessageCenter.Instance.StatusPrompt = "";
        }

        protected virtual void OnPostInstall()
        {
        }

        protected abstract void SetupAndPromptForNextAction();
        protected abstract void OnRestartTool();
        public abstract StatusInt OnElementModify(Element element);
        protected internal abstract bool OnResetButton(DgnButtonEvent ev);

        // Picks the element nearest in XY, within 1; with one picked, offers it for change.
        protected internal virtual bool OnDataButton(DgnButtonEvent ev)
        {
            if (ElementAgenda.GetCount() == 0)
            {
                double Distance(Element element) => element.GetCurveVector().ClosestPointBoundedXY(ev.Point).Distance;
                ElementAgenda.AddRange(Session.Instance.GetActiveDgnModel().Where(element => Distance(element) <= 1).OrderBy(Distance).Take(1));
                SetupAndPromptForNextAction();
            }
            else
            {
                OnElementModify(ElementAgenda.GetFirst());
                OnRestartTool();
            }
            return true;
        }
    }
}

namespace Bentley.DgnPlatformNET.Elements
{
    public class Element
    {
        internal DPoint3d[] Points;
        internal DgnModel Model = Session.Instance.GetActiveDgnModel();
        public MSElementType ElementType => Enum.Parse<MSElementType>(GetType().Name.Replace("Element", ""));
        public CurveVector GetCurveVector() => new(this is ShapeElement ? [.. Points, Points[0]] : Points);

        /// <summary>
        /// This stub always adds the element and reports Success; MicroStation's AddToModel can
        /// reject an element and return an error status.
        /// </summary>
        public StatusInt AddToModel()
        {
            Model.Add(this);
            return StatusInt.Success;
        }

        public override string ToString() => (ElementType + " " + string.Join(" ", Points)).ToLower();
    }

    public class LineElement : Element;
    public class LineStringElement : Element;
    public class ShapeElement : Element;

    public class TextElement : Element
    {
        internal TextBlock Block;
        public override string ToString() => "text " + Block.Text + " at " + Block.Origin;
    }

    public static class TextHandlerBase
    {
        public static Element CreateElement(Element template, TextBlock block) =>
            new TextElement { Block = block, Model = block.Model, Points = [block.Origin, block.Origin] };
    }
}

namespace Bentley.GeometryNET
{
    public record struct DPoint3d(double X, double Y, double Z)
    {
        public override string ToString() => X + "," + Y + "," + Z;
    }

    public record CurvePrimitive(DPoint3d Start, DPoint3d End)
    {
        internal double Length => Math.Sqrt(Math.Pow(End.X - Start.X, 2) + Math.Pow(End.Y - Start.Y, 2) + Math.Pow(End.Z - Start.Z, 2));
    }

    public record CurveLocationDetail(double Fraction, double Distance);

    public class CurveVector(DPoint3d[] points) : List<CurvePrimitive>(points.Zip(points[1..], (start, end) => new CurvePrimitive(start, end)))
    {
        public double SumOfLengths() => this.Sum(primitive => primitive.Length);

        // Z differences don't count; Fraction is the length to the point over all.
        public CurveLocationDetail ClosestPointBoundedXY(DPoint3d point) => this.Select((primitive, index) =>
        {
            var (start, end) = primitive;
            double dx = end.X - start.X, dy = end.Y - start.Y, square = dx * dx + dy * dy;
            double px = point.X - start.X, py = point.Y - start.Y;
            double t = square > 0 ? Math.Clamp((px * dx + py * dy) / square, 0, 1) : 0;
            double along = this.Take(index).Sum(previous => previous.Length) + t * primitive.Length;
            return new CurveLocationDetail(along / SumOfLengths(), Math.Sqrt(Math.Pow(px - t * dx, 2) + Math.Pow(py - t * dy, 2)));
        }).MinBy(detail => detail.Distance);
    }
}
