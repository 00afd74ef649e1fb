/*
 * Wraps a native video player reached through P/Invoke into the app itself ("__Internal"), calling
 * it only when running as an iPhone player; on other platforms the members just keep or return
 * cached values. A caller sets a path, calls play, then calls UpdateTexture repeatedly. Early
 * calls poll p_ready until the native side reports size, duration and fps; that creates a texture
 * and binds it to every registered material. Later calls hand the texture's native id to p_update.
 * Bound materials get a vertical flip, which stop and removeMaterial undo, and stop and Dispose
 * destroy the texture.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

namespace iPlayer
{
    public class iPlayer
    {
        [DllImport("__Internal")]
        private static extern void p_playVideo(string videoPath);
      
        [DllImport("__Internal")]
        private static extern bool p_ready(out int width, out int height, out float duration, out float fps);
      
        [DllImport("__Internal")]
        private static extern void p_pause();

        [DllImport("__Internal")]
        private static extern void p_stop();

        [DllImport("__Internal")]
        private static extern void p_seek(float time);

        [DllImport("__Internal")]
        private static extern void p_update(int tid);

        [DllImport("__Internal")]
        private static extern void p_volume(float volume);

        [DllImport("__Internal")]
        private static extern float p_currentTime();

        [DllImport("__Internal")]
        private static extern bool p_isfinished();

        /// <summary>
        /// Polls the native side on iPhone and clears the play flag once finished, so a later play
        /// call starts playback again instead of returning early.
        /// </summary>
        public bool IsFinished
        {
            get
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    _isFinished = p_isfinished();
                    if (_isFinished)
                    {
                        _isplay = false;
                    }
                }
                return _isFinished;
            }
        }

        private string _path;
        /// <summary>
        /// Only play changes this, and only when the path is null or empty.
        /// </summary>
        private string _error = "no init";
        private Texture2D _texture;
        private int _width;
        private int _height;
        private float _duration;
        private float _currentTime;
        private float _fps;
        private float _volume = 1f;
        private bool _isplay;
        private bool _isFinished;
        private bool _isready;
        private int textureID;
        /// <summary>
        /// Holds every material to keep bound; duplicates are allowed and Remove drops only the
        /// first match.
        /// </summary>
        private System.Collections.ArrayList materialList = new System.Collections.ArrayList();

        public void addMaterial(Material m)
        {
            materialList.Add(m);
            // A Texture2D tests false when null or destroyed, so materials added before the player
            // is ready are bound later in UpdateTexture.
            if (_texture)
            {
                m.mainTexture = _texture;
                // Scale y -1 with offset y 1 maps v to 1 - v, e.g. 0.25 samples 0.75, flipping the
                // image vertically.
                m.mainTextureScale = new Vector2(1f, -1f);
                m.mainTextureOffset = new Vector2(0f, 1f);
            }

        }

        public void removeMaterial(Material m)
        {
            // The reset below runs even if the material was never in the list.
            materialList.Remove(m);
            m.mainTexture = null;
            m.mainTextureScale = new Vector2(1f, 1f);
            m.mainTextureOffset = new Vector2(0f, 0f);
        }

        public bool IsPlay
        {
            get { return _isplay; }
        }

        public Texture2D OutPutTexture
        {
            get { return _texture; }
        }

        public int Width
        {
            get { return _width; }
        }

        public int Height
        {
            get { return _height; }
        }

        public string Error
        {
            get { return _error; }
        }

        public float Duration
        {
            get { return _duration; }
        }

        public float CurrentTime
        {
            get
            {
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // _isFinished is only refreshed by the IsFinished getter, so this reports the
                    // duration only after IsFinished has been read as true.
                    if (_isFinished)
                    {
                        _currentTime = _duration;
                    }
                    else
                    {
                        _currentTime = p_currentTime();
                    }
                }
                return _currentTime;
            }
      
        }

        public float FPS
        {
            get { return _fps; }
        }

        public string Path
        {
            set { _path = value; }
            get { return _path; }
        }

        public float Volume
        {
            set
            {
                // Stored unclamped on every platform, but forwarded to the native player only on
                // iPhone.
                _volume = value;
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    p_volume(_volume);
                }
            }
            get { return _volume; }
        }

        public iPlayer()
        {
            _isready = false;
        }

        public iPlayer(string path)
        {
            _path = path;
            _isready = false;
        }

        public void play()
        {
            // A second play while playing does nothing; after pause the flag is clear, so play
            // calls p_playVideo again.
            if (_isplay)
            {
                return;
            }
            if (string.IsNullOrEmpty(_path))
            {
                _error = "video path is null";
                return;
            }
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                p_playVideo(_path);
                _isplay = true;
            }
        }

        public void seekTime(float time)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                p_seek(time);
            }
        }

        public void pause()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                p_pause();
                _isplay = false;
            }
        }

        public void stop()
        {
            _isplay = false;
            // Clearing readiness makes the next playback poll p_ready again, and nulling the
            // texture below lets UpdateTexture create a new one sized to the new video.
            _isready = false;
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                p_stop();
            }
            foreach (Material m in materialList)
            {
                m.mainTexture = null;
                m.mainTextureScale = new Vector2(1f, 1f);
                m.mainTextureOffset = new Vector2(0f, 0f);
            }
            UnityEngine.Object.Destroy(_texture);
            _texture = null;
        }

        public void Dispose()
        {
            // Only the texture is released; play state, readiness and the material list are left
            // unchanged.
            if (_texture != null)
            {
                UnityEngine.Object.Destroy(_texture);
                _texture = null;
            }
        }

        public void UpdateTexture()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (!_isplay)
                {
                    return;
                }
                //获取视频信息
                if (!_isready)
                {
                    // The out arguments write the size, duration and fps straight into the fields
                    // that Width, Height, Duration and FPS return.
                    if (p_ready(out _width, out _height, out _duration, out _fps))
                    {
                        _isready = true;
                        if (!_texture)
                        {
                            // Sized from the dimensions the native player reported, ARGB32 with no
                            // mipmaps.
                            _texture = new Texture2D(_width, _height, TextureFormat.ARGB32, false);
                            foreach (Material m in materialList)
                            {
                                m.mainTexture = _texture;
                                m.mainTextureScale = new Vector2(1, -1f);
                                m.mainTextureOffset = new Vector2(0, 1f);
                            }
                            // Cached once per texture and passed to p_update on every later call.
                            textureID = _texture.GetNativeTextureID();
                        }
                    }
                }
                else
                {
                    // If a texture already existed when readiness was reached, this keeps the id
                    // taken when that texture was made.
                    p_update(textureID);
                }
            }
        }
    }
}
