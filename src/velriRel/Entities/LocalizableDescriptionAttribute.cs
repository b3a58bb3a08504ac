/*
 * A description attribute whose constructor string is a resource key, resolved through the static
 * ResourceManager and Culture properties of the given resources type. The first read of
 * Description replaces DescriptionValue with the looked-up text, and later reads reuse it.
 */
namespace velriRel.Entities
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;

    [AttributeUsage(AttributeTargets.All, Inherited = false, AllowMultiple = true)]
    public sealed class LocalizableDescriptionAttribute : DescriptionAttribute
    {
        private readonly Type _resourcesType;
        private bool _isLocalized;

        public LocalizableDescriptionAttribute(string description, Type resourcesType)
            : base(description)
        {
            _resourcesType = resourcesType;
        }

        public override string Description
        {
            get
            {
                if (!_isLocalized)
                {
                    // Static properties of any visibility are found, so internal generated
                    // resource classes work.
                    var resourceManager = _resourcesType.InvokeMember("ResourceManager",
                        BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static,
                        null, null, new object[] { }) as ResourceManager;

                    // A null culture makes GetString use the current UI culture.
                    var resourceCulture = _resourcesType.InvokeMember("Culture",
                        BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static,
                        null, null, new object[] { }) as CultureInfo;

                    // This is set before the lookup, so a missing resource manager leaves the key
                    // as the description for good.
                    _isLocalized = true;

                    if (resourceManager != null)
                    {
                        // GetString returns null when the key is not found.
                        DescriptionValue = resourceManager.GetString(DescriptionValue, resourceCulture);
                    }
                }

                return DescriptionValue;
            }
        }

        /// <summary>
        /// This holds the resource key only until Description has first been read on this instance.
        /// </summary>
        public string LangKey => DescriptionValue;
    }
}
