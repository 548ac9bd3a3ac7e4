/*
 * Loads a configuration DLL from a file path, creates its configuration class by name, and lets
 * callers invoke that object's public methods by name. Because it derives from MarshalByRefObject,
 * General can create it inside a separate AppDomain. The DLL then stays loaded only there and is
 * released when that domain is unloaded.
 */
using System;
using System.Reflection;


namespace MelroRia.Config
{
    public class ConfigDLLProxy : MarshalByRefObject
    {
        protected Assembly m_Assembly = null;
        protected Object m_Object = null;

        public ConfigDLLProxy(string dll_path, string template_name)
        {
            m_Assembly = Assembly.LoadFrom(dll_path);
            // Lookup ignores case, so the lowercased name from MakeConfigClassName still matches;
            // CreateInstance returns null when no such class exists.
            m_Object = m_Assembly.CreateInstance(General.MakeConfigClassName(template_name), true,
                BindingFlags.Public | BindingFlags.Instance, null, null,
                System.Globalization.CultureInfo.CurrentCulture, null);
        }

        public ConfigDLLProxy(string dll_path, string template_name, string source_name)
        {
            m_Assembly = Assembly.LoadFrom(dll_path);
            m_Object = m_Assembly.CreateInstance(General.MakeConfigClassName(template_name), true,
                BindingFlags.Public | BindingFlags.Instance, null,
                new Object[3] { source_name, General.GetSourceRegPath(source_name), General.GetSourceDirectory(source_name) },
                System.Globalization.CultureInfo.CurrentCulture, null);

        }

        public Object CallFunction(string function_name, Object[] function_params)
        {
            Type type = m_Object.GetType();
            MethodInfo method = type.GetMethod(function_name);
            return method.Invoke(m_Object, function_params);
        }

        public Object GetClassObject()
        {
            return m_Object;
        }



    }
}
