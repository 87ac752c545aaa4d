global using TortaliaSoftware.Licensing;
