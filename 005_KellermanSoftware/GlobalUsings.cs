// K and T SerializationWinRT are one library under two names: joined here, not copied
global using TortaliaSoftware.SerializationWinRT;
global using TortaliaSoftware.Internal;
global using KellermanSoftware.SerializationWinRT;
global using KellermanSoftware.Internal;
