namespace KellermanSoftware.NinjaWinRTDatabase
{
	#region Using

	using System;

	#endregion

	/// <summary>
	/// Triggers are actions automatically called on classes of a specified type before or after an insert, update or delete
	/// </summary>
	public interface ITrigger
	{
		// ReSharper disable UnusedMember.Global
		// ReSharper disable UnusedMethodReturnValue.Global

		/// <summary>
        /// Tells the framework what the trigger action should be
		/// </summary>
		/// <value>The trigger action.</value>
		TriggerAction TriggerAction
		{
			// Selects the single point, before or after an insert, update or delete, at which the
			// trigger runs.
			get;
		}

		/// <summary>
        /// Indicates what type of class will trigger this event. Classes must be triggered individually.
		/// </summary>
		/// <value>The type of the trigger.</value>
		Type TriggerType
		{
			// Matching is on this exact type, so one trigger per class is needed.
			get;
		}

		/// <summary>
        /// Executes the trigger for the given type and instance
		/// </summary>
		void ExecuteTrigger(Type type, object instance);
        // ReSharper restore UnusedMember.Global
        // ReSharper restore UnusedMethodReturnValue.Global
	}
}
