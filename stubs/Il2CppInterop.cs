// Stand-in for Il2CppInterop and the Il2CppSystem collections: in the game,
// every managed object wraps a native IL2CPP one. Here they are plain .NET
// objects and collections.
using System.Threading;

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        // The native object's address: one per object.
        public nint Pointer { get; } = (nint)Interlocked.Increment(ref _lastPointer);

        /// <summary>
        /// This stub does a plain .NET cast; Il2CppInterop checks the native class instead.
        /// </summary>
        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue>
    {
    }
}
