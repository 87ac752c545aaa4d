namespace KellermanSoftware.NinjaDatabasePro
{
    using System;

    /// <summary>
    /// Code run for one type at one point in a save or delete.
    /// </summary>
    public interface ITrigger
    {
        /// <summary>
        /// When should the trigger fire
        /// </summary>
        TriggerAction TriggerAction { get; }

        /// <summary>
        /// The type that this trigger is handling
        /// </summary>
        Type TriggerType { get; }

        /// <summary>
        /// Called when an object is saved
        /// </summary>
        void ExecuteTrigger(Type type, object instance);
    }
}
