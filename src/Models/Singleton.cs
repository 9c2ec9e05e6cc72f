/*
 * Provides one lazily created instance per type T, built through T's non-public parameterless
 * constructor so that T can keep its constructor private. Instance reads the volatile field
 * without locking and enters the lock only while the field is still null. Inside the lock the
 * field is checked again, so concurrent first calls create a single object.
 */
using System;
using System.Reflection;

using Messenger.Commons;

namespace Messenger.Models
{
    public static class Singleton<T> where T : class
    {
        private static volatile T _instance;
        private static object _lock = new Object();
        public static T Instance
        {
            get
            {
                if (_instance == null)
                {
                    return ResetAndGetInstance();
                }
                return _instance;
            }
        }
        private static T ResetAndGetInstance()
        {
            lock (_lock)
            {
                if (_instance == null) { GetInstance(); }
            }
            return _instance;
        }
        private static void GetInstance()
        {
            ConstructorInfo info = null;
            try
            {
                // Looks only for a non-public parameterless instance constructor. A type with only
                // a public constructor yields null, the instance stays null, and every later
                // Instance call retries.
                info = typeof(T).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[0], null);
            }
            catch (ApplicationException ae)
            {
                Logger.Error(ae.Message);
            }
            // An internal constructor is logged as an error but is still invoked below.
            if (info == null || info.IsAssembly) { Logger.Error("A private or protected constructor is missing"); }
            if (info != null) { _instance = (T)info.Invoke(null); }
        }
    }
}
