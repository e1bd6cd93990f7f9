// Stands in for the Hyper.ComponentModel library (HyperDescriptor): HyperTypeDescriptionProvider.
// Own small replacement. The original speeds up TypeDescriptor property access; this one registers a
// provider that hands every request on to the type's previous provider, so properties, their order and
// their values are exactly what plain TypeDescriptor gives (only without the speed-up).
using System;
using System.ComponentModel;

namespace Hyper.ComponentModel
{
    public sealed class HyperTypeDescriptionProvider : TypeDescriptionProvider
    {
        public HyperTypeDescriptionProvider(TypeDescriptionProvider parent)
            : base(parent)
        {
        }

        /// <summary>
        /// Puts the provider in front of the current one for type.
        /// </summary>
        public static void Add(Type type)
        {
            TypeDescriptionProvider parent = TypeDescriptor.GetProvider(type);
            TypeDescriptor.AddProvider(new HyperTypeDescriptionProvider(parent), type);
        }
    }
}
