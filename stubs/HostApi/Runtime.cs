// Stand-in for the host's runtime namespace: command registration, errors, class
// descriptors and the status bar progress meter. The host itself can't be had here.
using System;

namespace Autodesk.AutoCAD.Runtime
{
    [Flags]
    public enum CommandFlags { Modal = 0, Transparent = 1, UsePickSet = 2, Redraw = 4, Session = 0x200000 }

    /// <summary>
    /// Marks a method as a command; the stand-in host registers it under its global name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public sealed class CommandMethodAttribute : Attribute
    {
        public CommandMethodAttribute(string groupName, string globalName, CommandFlags flags)
        {
            GroupName = groupName;
            GlobalName = globalName;
            Flags = flags;
        }

        public string GroupName { get; }
        public string GlobalName { get; }
        public CommandFlags Flags { get; }
    }

    public enum ErrorStatus
    {
        OK, InvalidInput, NullObjectId, WasErased, KeyNotFound, DuplicateRecordName, InvalidIndex,
        NotApplicable, FileNotFound, NotInDatabase, WrongObjectType, WasOpenedForWrite
    }

    public class Exception : System.Exception
    {
        public Exception(ErrorStatus errorStatus) : base("e" + errorStatus)
        {
            ErrorStatus = errorStatus;
        }

        public ErrorStatus ErrorStatus { get; }
    }

    /// <summary>
    /// A class descriptor; Name is the host's class name, such as AcDbLine.
    /// </summary>
    public class RXClass
    {
        internal RXClass(string name, string dxfName)
        {
            Name = name;
            DxfName = dxfName;
        }

        public string Name { get; }
        public string DxfName { get; }
    }

    /// <summary>
    /// The status bar progress meter; the stand-in prints the label when it starts.
    /// </summary>
    public class ProgressMeter : IDisposable
    {
        public int Limit { get; private set; }
        public int Position { get; private set; }

        public void SetLimit(int max)
        {
            Limit = max;
        }

        public void Start(string displayString)
        {
            Position = 0;
            Console.Write("\n" + displayString);
        }

        public void MeterProgress()
        {
            Position++;
        }

        public void Stop()
        {
            Console.Write(" done");
        }

        public void Dispose()
        {
        }
    }
}
