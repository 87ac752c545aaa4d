/*
 * A plain pair of a member name and its Type, with no behavior.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    public class Field
    {
        public string Name { get; set; }
        public Type FieldType { get; set; }
    }

}
