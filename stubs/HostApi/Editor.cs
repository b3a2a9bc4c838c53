// Stand-in for the host's command line. Prompts go to standard output and each answer is a
// line of standard input: a pick is an object's handle, a selection is handles separated by
// spaces, a point is x,y or x,y,z, a keyword is its word. An empty line takes the default
// keyword or gives None; *Cancel* or the end of input cancels.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.Geometry;

namespace Autodesk.AutoCAD.EditorInput
{
    public enum PromptStatus { OK = 5100, None = 5000, Modeless = 5027, Other = 5028, Cancel = -5002, Error = -5001, Keyword = -5005 }

    public class Keyword
    {
        internal Keyword(string globalName, string displayName)
        {
            GlobalName = globalName;
            DisplayName = displayName;
        }

        public string GlobalName { get; }
        public string DisplayName { get; }
    }

    public class KeywordCollection : IEnumerable<Keyword>
    {
        private readonly List<Keyword> keywords = new List<Keyword>();

        public int Count => keywords.Count;

        /// <summary>
        /// The keyword's first word is what the user types and what the prompt returns.
        /// </summary>
        public string Default { get; set; }

        public void Add(string globalAndLocalName)
        {
            keywords.Add(new Keyword(globalAndLocalName.Split(' ')[0], globalAndLocalName));
        }

        public void Add(string globalName, string localName, string displayName)
        {
            keywords.Add(new Keyword(globalName, displayName));
        }

        internal Keyword Find(string answer)
        {
            return keywords.FirstOrDefault(k => string.Equals(k.GlobalName, answer, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<Keyword> GetEnumerator()
        {
            return keywords.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override string ToString()
        {
            return keywords.Count == 0 ? "" : " [" + string.Join("/", keywords.Select(k => k.DisplayName)) + "]" + (Default != null ? " <" + Default + ">" : "");
        }
    }

    public abstract class PromptOptions
    {
        protected PromptOptions(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public KeywordCollection Keywords { get; } = new KeywordCollection();
        public bool AppendKeywordsToMessage { get; set; } = true;
        public bool AllowNone { get; set; }

        internal string Prompt => Message + (AppendKeywordsToMessage ? Keywords.ToString() : "");
    }

    public class PromptStringOptions : PromptOptions
    {
        public PromptStringOptions(string message) : base(message)
        {
        }

        public bool AllowSpaces { get; set; }
    }

    public class PromptKeywordOptions : PromptOptions
    {
        public PromptKeywordOptions(string message) : base(message)
        {
        }
    }

    public class PromptPointOptions : PromptOptions
    {
        public PromptPointOptions(string message) : base(message)
        {
        }
    }

    public class PromptDoubleOptions : PromptOptions
    {
        public PromptDoubleOptions(string message) : base(message)
        {
        }

        public bool AllowNegative { get; set; } = true;
        public bool AllowZero { get; set; } = true;
        public bool AllowArbitraryInput { get; set; }
    }

    public class PromptEntityOptions : PromptOptions
    {
        internal readonly List<Type> AllowedClasses = new List<Type>();
        internal string RejectMessage = "\nInvalid selection";

        public PromptEntityOptions(string message) : base(message)
        {
        }

        /// <summary>
        /// Objects of the class, and of classes derived from it, may be picked.
        /// </summary>
        public void AddAllowedClass(Type type, bool exactMatch)
        {
            // exactMatch is ignored, whereas the host with true accepts only that class. The host
            // also requires SetRejectMessage to be called first, which this stub doesn't check.
            AllowedClasses.Add(type);
        }

        public void SetRejectMessage(string message)
        {
            RejectMessage = message;
        }
    }

    public class PromptSelectionOptions
    {
        public string MessageForAdding { get; set; } = "\nSelect objects";
        public bool AllowSubSelections { get; set; }
        public bool RejectObjectsOnLockedLayers { get; set; }
    }

    /// <summary>
    /// Keeps the objects whose DXF name is one of the filter's start names.
    /// </summary>
    public class SelectionFilter
    {
        private readonly TypedValue[] values;

        public SelectionFilter(TypedValue[] value)
        {
            values = value;
        }

        internal bool Accepts(DBObject obj)
        {
            var names = values.Where(v => v.TypeCode == (short)DxfCode.Start).Select(v => (string)v.Value).ToList();
            return names.Count == 0 || names.Contains(obj.ObjectClass.DxfName, StringComparer.OrdinalIgnoreCase);
        }
    }

    public class PromptResult
    {
        internal PromptResult(PromptStatus status, string stringResult)
        {
            Status = status;
            StringResult = stringResult;
        }

        public PromptStatus Status { get; }
        public string StringResult { get; }
    }

    public class PromptEntityResult : PromptResult
    {
        internal PromptEntityResult(PromptStatus status, string stringResult, ObjectId objectId) : base(status, stringResult)
        {
            ObjectId = objectId;
        }

        public ObjectId ObjectId { get; }
    }

    public class PromptDoubleResult : PromptResult
    {
        internal PromptDoubleResult(PromptStatus status, string stringResult, double value) : base(status, stringResult)
        {
            Value = value;
        }

        public double Value { get; }
    }

    public class PromptPointResult : PromptResult
    {
        internal PromptPointResult(PromptStatus status, string stringResult, Point3d value) : base(status, stringResult)
        {
            Value = value;
        }

        public Point3d Value { get; }
    }

    public class PromptSelectionResult
    {
        internal PromptSelectionResult(PromptStatus status, SelectionSet value)
        {
            Status = status;
            Value = value;
        }

        public PromptStatus Status { get; }
        public SelectionSet Value { get; }
    }

    public class SelectedObject
    {
        internal SelectedObject(ObjectId id)
        {
            ObjectId = id;
        }

        public ObjectId ObjectId { get; }
    }

    public class SelectionSet : IEnumerable
    {
        private readonly List<ObjectId> ids;

        internal SelectionSet(List<ObjectId> ids)
        {
            this.ids = ids;
        }

        public int Count => ids.Count;
        public SelectedObject this[int index] => new SelectedObject(ids[index]);

        public ObjectId[] GetObjectIds()
        {
            return ids.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return ids.Select(id => new SelectedObject(id)).GetEnumerator();
        }
    }

    public class Editor
    {
        private readonly Document document;

        internal Editor(Document document)
        {
            this.document = document;
        }

        public void WriteMessage(string message, params object[] parameter)
        {
            Console.Write(parameter.Length == 0 ? message : string.Format(message, parameter));
        }

        /// <summary>
        /// The stand-in has no display to regenerate.
        /// </summary>
        public void Regen()
        {
        }

        /// <summary>
        /// Prints the prompt and reads one answer, echoed when it comes from a file or pipe;
        /// null when the user cancels.
        /// </summary>
        private static string Ask(string prompt)
        {
            Console.Write(prompt);
            string line = Console.In.ReadLine();
            if (line != null && Console.IsInputRedirected) Console.WriteLine(line);
            line = line?.Trim();
            return line == "*Cancel*" ? null : line;
        }

        private DBObject Find(string handle)
        {
            long value;
            if (!long.TryParse(handle, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value)) return null;
            DBObject obj = document.Database.IdOfHandle(value).Find();
            return obj is Entity && !obj.IsErased ? obj : null;
        }

        private static bool TryNumber(string text, out double value)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
        }

        public PromptSelectionResult SelectImplied()
        {
            // There is never a pickfirst set here, whereas the host returns the objects already
            // selected when there are any.
            return new PromptSelectionResult(PromptStatus.Error, null);
        }

        public PromptSelectionResult GetSelection(SelectionFilter filter)
        {
            return GetSelection(new PromptSelectionOptions(), filter);
        }

        public PromptSelectionResult GetSelection(PromptSelectionOptions options)
        {
            return GetSelection(options, null);
        }

        /// <summary>
        /// Objects that the filter doesn't keep are left out; a selection that keeps nothing
        /// is an error.
        /// </summary>
        public PromptSelectionResult GetSelection(PromptSelectionOptions options, SelectionFilter filter)
        {
            // AllowSubSelections and RejectObjectsOnLockedLayers are ignored, so objects on locked
            // layers can be selected.
            string answer = Ask(options.MessageForAdding + ": ");
            if (answer == null) return new PromptSelectionResult(PromptStatus.Cancel, null);
            List<ObjectId> ids = answer.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(Find)
                .Where(o => o != null && (filter == null || filter.Accepts(o))).Select(o => o.ObjectId).Distinct().ToList();
            WriteMessage("\n" + ids.Count + " found");
            return ids.Count == 0 ? new PromptSelectionResult(PromptStatus.Error, null) : new PromptSelectionResult(PromptStatus.OK, new SelectionSet(ids));
        }

        public PromptEntityResult GetEntity(string message)
        {
            return GetEntity(new PromptEntityOptions(message));
        }

        public PromptEntityResult GetEntity(PromptEntityOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Prompt);
                if (answer == null) return new PromptEntityResult(PromptStatus.Cancel, null, ObjectId.Null);
                if (answer.Length == 0 && options.Keywords.Default != null) return new PromptEntityResult(PromptStatus.Keyword, options.Keywords.Default, ObjectId.Null);
                if (answer.Length == 0) return new PromptEntityResult(PromptStatus.None, "", ObjectId.Null);
                Keyword keyword = options.Keywords.Find(answer);
                if (keyword != null) return new PromptEntityResult(PromptStatus.Keyword, keyword.GlobalName, ObjectId.Null);
                DBObject obj = Find(answer);
                if (obj == null) WriteMessage("\n*Invalid selection*");
                else if (options.AllowedClasses.Count > 0 && !options.AllowedClasses.Any(t => t.IsInstanceOfType(obj))) WriteMessage(options.RejectMessage);
                else return new PromptEntityResult(PromptStatus.OK, "", obj.ObjectId);
            }
        }

        public PromptResult GetString(PromptStringOptions options)
        {
            string answer = Ask(options.Message);
            if (answer == null) return new PromptResult(PromptStatus.Cancel, null);
            return new PromptResult(PromptStatus.OK, options.AllowSpaces ? answer : answer.Split(' ')[0]);
        }

        public PromptResult GetKeywords(PromptKeywordOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Prompt);
                if (answer == null) return new PromptResult(PromptStatus.Cancel, null);
                if (answer.Length == 0 && options.Keywords.Default != null) return new PromptResult(PromptStatus.OK, options.Keywords.Default);
                if (answer.Length == 0 && options.AllowNone) return new PromptResult(PromptStatus.None, "");
                Keyword keyword = options.Keywords.Find(answer);
                if (keyword != null) return new PromptResult(PromptStatus.OK, keyword.GlobalName);
                WriteMessage("\nInvalid option keyword.");
            }
        }

        public PromptDoubleResult GetDistance(string message)
        {
            // Only a typed number is read here, whereas the host's GetDistance also lets the user
            // pick two points.
            return GetDouble(new PromptDoubleOptions(message));
        }

        public PromptDoubleResult GetDouble(PromptDoubleOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Prompt);
                if (answer == null) return new PromptDoubleResult(PromptStatus.Cancel, null, 0);
                // An empty answer gives None even when AllowNone is false, and keywords shown in
                // the prompt are never matched. A typed keyword therefore gets "Requires numeric
                // value." here, whereas the host returns Keyword. AllowArbitraryInput is ignored.
                if (answer.Length == 0) return new PromptDoubleResult(PromptStatus.None, "", 0);
                double value;
                if (!TryNumber(answer, out value)) WriteMessage("\nRequires numeric value.");
                else if (!options.AllowNegative && value < 0) WriteMessage("\nValue must be positive.");
                else if (!options.AllowZero && value == 0) WriteMessage("\nValue must be nonzero.");
                else return new PromptDoubleResult(PromptStatus.OK, "", value);
            }
        }

        /// <summary>
        /// The stand-in's drawings have no user coordinate systems, so the current one is the
        /// world's.
        /// </summary>
        public Matrix3d CurrentUserCoordinateSystem => Matrix3d.Identity;

        public PromptPointResult GetPoint(string message)
        {
            return GetPoint(new PromptPointOptions(message));
        }

        public PromptPointResult GetPoint(PromptPointOptions options)
        {
            while (true)
            {
                string answer = Ask(options.Prompt);
                if (answer == null) return new PromptPointResult(PromptStatus.Cancel, null, new Point3d());
                // An empty answer gives None whatever AllowNone says, and keywords are never
                // matched, unlike the host's GetPoint, which returns Keyword for them.
                if (answer.Length == 0) return new PromptPointResult(PromptStatus.None, "", new Point3d());
                var values = new List<double>();
                foreach (string part in answer.Split(','))
                {
                    double value;
                    if (TryNumber(part, out value)) values.Add(value);
                }
                if (values.Count == answer.Split(',').Length && (values.Count == 2 || values.Count == 3))
                {
                    return new PromptPointResult(PromptStatus.OK, "", new Point3d(values[0], values[1], values.Count == 3 ? values[2] : 0));
                }
                WriteMessage("\nInvalid point.");
            }
        }
    }
}
