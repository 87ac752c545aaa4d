/*
 * Lists four foreign key actions; three carry a Description attribute giving spaced display text.
 */
using System;
using System.ComponentModel;

namespace KellermanSoftware.NetDataAccessLayer
{
    public enum ForeignKeyAction
    {
        [Description("No Action")]
        NoAction,
        [Description("Set Null")]
        SetNull,
        [Description("Set Default")]
        SetDefault,
        Cascade
    }
}
