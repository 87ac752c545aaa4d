using System;

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Occasionally there is a Class outlying your domain classes such as SUPPORT_PERSON while 
    /// you instead want to have a general Person class as the domain model object instead.  In 
    /// this case you can have all the DAL classes user Person for an object, while marking the 
    /// SupportPerson class as invisible.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class IgnoreClassAttribute : Attribute
    {
    }
}
