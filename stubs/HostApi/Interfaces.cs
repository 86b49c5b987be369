// Stand-in for the simulator host program's API: the interfaces the plug-in calls, written from
// the plug-in's calls only. It is not the host's own library.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace LaerdalSimulatorAPI
{
    /// <summary>What the host calls on a loaded plug-in.</summary>
    public interface IPlugin
    {
        string DisplayName { get; }
        object Content { get; }
        void Create();
        void SetupParameters();
        void PrepareToClose();
    }

    public enum VariantType
    {
        Unknown = 0,
        Void,
        Boolean,
        Int32,
        Double,
        String,
        StringArray,
        ObjectArray
    }

    public interface IParameter
    {
        string Name { get; }
        string Description { get; }
        VariantType BaseDataType { get; }
        object ObjectValue { get; set; }
    }

    /// <summary>Raised with the property name "Value" whenever the value changes.</summary>
    public interface IValueChanged
    {
        event PropertyChangedEventHandler ValueChanged;
    }

    public interface IParameterAppValue<T> : IParameter
    {
        T Value { get; set; }
    }

    /// <summary>An application event of the host, such as "debrief files ready".</summary>
    public interface IParameterAppEvent : IParameter
    {
        event PropertyChangedEventHandler Triggered;
    }

    /// <summary>An on/off application event; Trigger sets it on.</summary>
    public interface IParameterAppEventBool : IParameter, IValueChanged
    {
        bool Value { get; set; }
        void Trigger();
    }

    public class EventInfo
    {
        public string EventId { get; set; }
        public string[] Values { get; set; } = new string[0];
    }

    public class SessionLogEventArgs : EventArgs
    {
        public SessionLogEventArgs(IEnumerable<SessionLog.LogElementType> newItems, bool wasReloaded)
        {
            NewItems = newItems;
            WasReloaded = wasReloaded;
        }

        public IEnumerable<SessionLog.LogElementType> NewItems { get; }
        public bool WasReloaded { get; }
    }

    public interface IManikin
    {
        event EventHandler<SessionLogEventArgs> SessionLogChanged;
        string GetManikinType();
        IParameter GetParameter(string name);
        IParameterAppValue<T> GetParameterAppValue<T>(string name);
        IParameterAppEvent GetParameterAppEvent(string name);
        IParameterAppEventBool GetParameterAppEventBool(string name);
        EventInfo[] GetAllKnownEventInfoList();
        EventInfo[] GetEventInfoList(string[] eventIds);
        IEnumerable<string> GetFilesInDirectory(string directory, bool recursive);
        void DownloadFileAndWait(string manikinPath, string localPath);
    }

    public class ManikinException : Exception
    {
        public ManikinException(string message) : base(message) { }
    }
}
