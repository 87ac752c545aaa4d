using System;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    ///     A trigger executed on a database action
    /// </summary>
    public interface ITrigger
    {
        TriggerAction TriggerAction { get; }

        Type TriggerType { get; }

        /// <summary>
        /// Called with the record's type and the instance the action applies to.
        /// </summary>
        void ExecuteTrigger(Type type, object instance);
    }
}
