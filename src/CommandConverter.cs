/*
 * Lets a property grid edit a Command-typed property as a drop-down of command class names, and
 * turns the chosen name into a new instance of that class. The name table is found by reflection
 * once and cached in static fields shared by all converter instances.
 */
using System;
using System.Collections.Generic;

using System.ComponentModel;
using System.Reflection;
using System.Globalization;

namespace TormeNix.ncPod
{
    public class CommandConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value.GetType() == typeof(string))
            {
                // The name table is built lazily in GetStandardValues, so it is asked for here too.
                GetStandardValues(context);
                // An unknown name makes the dictionary indexer throw KeyNotFoundException, and
                // Activator.CreateInstance needs a public parameterless constructor.
                return Activator.CreateInstance(commandClasses[value as string]);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            if (commandClasses == null)
            {
                commandClasses = new SortedDictionary<string, Type>();
                Assembly assembly = Assembly.GetAssembly(typeof(Command));
                foreach (Type classType in assembly.GetExportedTypes())
                {
                    // Only exported, concrete subclasses of Command in Command's own assembly are
                    // listed, keyed by simple name, so of two such classes with the same name only
                    // the last one found is kept.
                    if (classType.IsSubclassOf(typeof(Command)) && (!classType.IsAbstract))
                    {
                        commandClasses[classType.Name] = classType;
                    }
                }
                commandClassNames = new StandardValuesCollection(commandClasses.Keys);
            }
            return commandClassNames;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            // Exclusive values make the grid offer only these names, not free text.
            return true;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        static SortedDictionary<string, Type> commandClasses;
        static System.ComponentModel.TypeConverter.StandardValuesCollection commandClassNames;
    }
}
