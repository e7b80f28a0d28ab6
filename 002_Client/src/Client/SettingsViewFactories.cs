/*
 * Builds settings editor widgets by reflection. For each generic instantiation, ViewFactory scans
 * the loaded assemblies once for subclasses of the widget type. It then creates the first type
 * whose attribute of type A satisfies a predicate, or returns the default when none does.
 * SettingsViewFactory matches EditorForTypeDescriptor attributes to the descriptor's runtime type,
 * and SettingsViewFactories hands out one shared, lazily created instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GLib;
using Gtk;
using Daldevel.RemoteDesktopManager.Business;

namespace Client
{
    public class SettingsViewFactories
    {
        private static SettingsViewFactory settingsView;
        public static SettingsViewFactory SettingsView
        {
            get
            {
                // The factory is created on first access and reused on every later access.
                return settingsView ?? (settingsView = new SettingsViewFactory());
            }
        }
    }

    public abstract class ViewFactory<T, A, M>
        where T : Widget
        where A : Attribute
    {
        /// <summary>
        /// Static fields belong to each closed generic type, so every T, A, M combination performs
        /// its own single scan.
        /// </summary>
        private static readonly Type[] typeCache = SearchTypes(typeof(T)).ToArray();


        public abstract T Create(M model, params object[] args);

        public T Create(Func<object, bool> predicate)
        {
            return Create(predicate, new object[0]);
        }

        protected T Create(Func<object, bool> predicate, params object[] args)
        {
            Type type = typeCache.FirstOrDefault(t => t.GetCustomAttributes(typeof(A), false).Any(predicate));
            return type != null ? (T)Activator.CreateInstance(type, args) : default(T);
        }

        private static IEnumerable<Type> SearchTypes(Type subclassOf)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (var type in tp(assembly))
                {
                    if (type.IsSubclassOf(typeof(T)))
                    {
                        yield return type;
                    }
                }
            }
        }

        /// <summary>
        /// When some types fail to load, it returns the ones that did load, so one faulty assembly
        /// does not stop the scan.
        /// </summary>
        internal static IEnumerable<Type> tp(System.Reflection.Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }
    }

    public class SettingsViewFactory : ViewFactory<Widget, EditorForTypeDescriptorAttribute, IConnectionTypeDescriptor>
    {
        public override Widget Create(IConnectionTypeDescriptor model, params object[] args)
        {
            // A null model gives null; otherwise the match is the editor whose TypeDescriptor
            // equals the model's exact runtime type.
            return model == null ? null : Create(x => x != null && ((EditorForTypeDescriptorAttribute)x).TypeDescriptor == model.GetType(), args);
        }
    }
}
