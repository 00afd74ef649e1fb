// Stand-in for the Unity engine, which can't run here: only the members that src/iPlayer.cs
// calls, so the library builds and runs off Unity. It draws nothing.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxPlayer,
        IPhonePlayer
    }

    public static class Application
    {
        // Settable here, so that a host or a test can play an iPhone's part.
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
    }

    public class Object
    {
        private bool _destroyed;

        public static void Destroy(Object obj)
        {
            if (obj != null)
            {
                obj._destroyed = true;
            }
        }

        // As in Unity, a null or destroyed object counts as false.
        public static implicit operator bool(Object obj)
        {
            return obj != null && !obj._destroyed;
        }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        ARGB32
    }

    public class Texture2D : Texture
    {
        private static int _lastID;
        private readonly int _id;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _id = ++_lastID;
        }

        // An id that tells one texture from another.
        public int GetNativeTextureID()
        {
            return _id;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; }
        public Vector2 mainTextureOffset { get; set; }
    }
}
