/*
 * A callback run with a type and instance at one trigger point.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
  public interface ITrigger
  {
    TriggerAction TriggerAction { get; }

    Type TriggerType { get; }

    void ExecuteTrigger(Type type, object instance);
  }
}
