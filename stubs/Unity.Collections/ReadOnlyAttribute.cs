// Stand-in for Unity.Collections' ReadOnly attribute, written from this project's calls. It only marks fields.
using System;

namespace Unity.Collections
{
    [AttributeUsage(AttributeTargets.Field)]
    public class ReadOnlyAttribute : Attribute { }
}
