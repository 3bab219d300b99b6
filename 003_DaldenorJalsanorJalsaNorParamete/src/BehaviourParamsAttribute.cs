using System;
namespace Daldenor.Jalsanor.JalsaNorParameters
{
    /// <summary>
    /// Marks a BehaviourParams or DebugParams member with its default value and, for the settings
    /// that must be present in the file, a description and the IsRequired flag.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class BehaviourParamsAttribute : Attribute
    {
        public object DefaultValue { get; set; }
        public string Description { get; set; }
        public bool IsRequired { get; set; }
    }
}
