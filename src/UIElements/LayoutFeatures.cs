/*
 * Checks only that a configuration is given, then keeps nothing from it.
 */
using System;
using TestdocViewer.Contracts;

namespace TestdocViewer.UIElements
{
    public class LayoutFeatures : ILayoutFeatures
    {
        public LayoutFeatures(IConfiguration configuration)
        {
            if (configuration == null) throw new ArgumentNullException("configuration");
        }
    }
}
