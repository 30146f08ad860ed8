using System;

namespace Ixtelin.Emily.Common
{
    /// <summary>
    /// One instance per T, made on first use.
    /// </summary>
    public static class Singleton<T> where T : new()
    {
        static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get
            {
                return instance.Value;
            }
        }
    }
}
