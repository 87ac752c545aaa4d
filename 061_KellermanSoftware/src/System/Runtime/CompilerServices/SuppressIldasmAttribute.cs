/*
 * Declares a memberless attribute class within the System.Runtime.CompilerServices namespace.
 */
using System;

namespace System.Runtime.CompilerServices
{
    public class SuppressIldasmAttribute : Attribute
    {
        public SuppressIldasmAttribute() { }
    }
} 
