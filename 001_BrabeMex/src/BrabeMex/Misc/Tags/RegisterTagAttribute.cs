using System;

namespace BrabeMex.Misc.Tags
{
    /// <summary>
    /// Names a special tag that a component responds to, so that the tag is known to be in use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RegisterTagAttribute : Attribute
    {
        public SpecialTags Tag { get; }

        public RegisterTagAttribute(SpecialTags tag)
        {
            Tag = tag;
        }
    }
}
