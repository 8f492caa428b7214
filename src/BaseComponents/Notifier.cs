/*
 * Abstract base for notifiers: it holds a shared Log plus a name, source and type, and leaves
 * Notify for subclasses to act on a ResultGeneral.
 */
using System;
using ElneBex;
using ZennoTo.Interop;

namespace ZennoTo.BaseComponents
{
    public abstract class Notifier
    {
        public Log Log;

        public string Name { get; set; }

        public NotifierSource Source { get; set; }

        public NotifierType Type { get; set; }

        public Notifier(ref Log log)
        {
            this.Log = log;
        }

        /// <summary>
        /// Only this constructor writes a log entry; the one-argument constructor leaves Name,
        /// Source and Type at their defaults.
        /// </summary>
        public Notifier(string name, NotifierSource source, NotifierType type, ref Log log)
        {
            this.Name = name;
            this.Source = source;
            this.Type = type;

            this.Log = log;
            this.Log.Write(1,
                           string.Format("{0} (Notifier Object) : Notifier is instantiated.", this.Name),
                           "Notifier::Notifier");
        }

        public abstract void Notify(ResultGeneral result);
    }
}
