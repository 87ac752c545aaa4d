/*
 * Pairs a name with a CLR type to describe one field.
 */
namespace KellermanSoftware.NinjaDatabasePro {
    public class Field {
        public System.Type FieldType {
            get;
            set;
        }

        public string Name {
            get;
            set;
        }
    }
}
