using System;

#pragma warning disable 1591
namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Interface that all triggers must implement
    /// </summary>
    public interface ITrigger
    {
        /// <summary>
        /// What type of trigger
        /// </summary>
        TriggerAction TriggerAction { get; }        

        /// <summary>
        /// Tye type
        /// </summary>
        Type TriggerType { get; }

        /// <summary>
        /// Execute the trigger
        /// </summary>
        /// <param name="type"></param>
        /// <param name="instance"></param>
        void ExecuteTrigger(Type type, object instance);
    }
}
#pragma warning restore 1591
