// Stand-in for Unity's UnityEngine.Camera (plain: projection data and screen/viewport/world maths, nothing rendered; see README).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        float m_OrthographicSize = 5f;
        /// <summary>
        /// Cameras start orthographic in this stub, whereas a camera made in Unity starts with a
        /// perspective projection.
        /// </summary>
        bool m_Orthographic = true;
        float m_FieldOfView = 60f;
        float m_Aspect = -1f;
        /// <summary>
        /// Depth has no setter here, so every camera keeps 0 and allCameras may return tied cameras
        /// in any order; Unity's depth can be set.
        /// </summary>
        float m_Depth;
        Color m_BackgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        Rect m_Rect = new Rect(0f, 0f, 1f, 1f);

        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public Color backgroundColor { get => m_BackgroundColor; set => m_BackgroundColor = value; }

        public Rect pixelRect => new Rect(m_Rect.x * Screen.width, m_Rect.y * Screen.height, m_Rect.width * Screen.width, m_Rect.height * Screen.height);

        // Width over height of the pixel rect unless set; ResetAspect goes back to that.
        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; Rect r = pixelRect; return r.height > 0f ? r.width / r.height : 1f; }
            set => m_Aspect = value;
        }

        // Enabled cameras on active objects, by depth.
        public static Camera[] allCameras
        {
            get
            {
                var list = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled) list.Add(c);
                list.Sort((a, b) => a.m_Depth.CompareTo(b.m_Depth));
                return list.ToArray();
            }
        }

        // First enabled camera tagged "MainCamera"; if none is tagged, the first enabled camera (Unity gives null).
        public static Camera main
        {
            get
            {
                Camera[] cams = allCameras;
                foreach (Camera c in cams) if (c.CompareTag("MainCamera")) return c;
                return cams.Length > 0 ? cams[0] : null;
            }
        }

        // Half extents of the view at the given distance along the camera's forward axis.
        Vector2 HalfExtents(float distance)
        {
            float halfHeight = m_Orthographic ? m_OrthographicSize : distance * (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(halfHeight * aspect, halfHeight);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfExtents(position.z);
            Vector3 local = new Vector3((position.x * 2f - 1f) * half.x, (position.y * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(local.z);
            float vx = half.x != 0f ? local.x / half.x * 0.5f + 0.5f : 0.5f;
            float vy = half.y != 0f ? local.y / half.y * 0.5f + 0.5f : 0.5f;
            return new Vector3(vx, vy, local.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
    }
}
