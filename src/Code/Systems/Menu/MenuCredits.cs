/*
 * Plays a credits sequence of slides; each slide activates a set of objects, steers the menu
 * camera to a new position and size, and can pose the menu mech. Update counts down each slide's
 * wait time, with OK skipping ahead and Back ending early, then advances to the next slide and
 * starts a camera move. Every frame, the camera's progress toward its target sets a shared ratio
 * that fades and slides the new slide's objects in and the previous slide's objects out. After the
 * last slide, the object deactivates itself and m_callbackOnComplete runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class MenuCredits : MonoBehaviour
{
    /// <summary>
    /// None leaves the mech's wheel controls as they were; each other value sets both wheel
    /// controls.
    /// </summary>
    public enum eMechWheels
    {
        None,
        Stop,
        Left,
        Right,
    }

    [Serializable]
    public class CreditData
    {
        public string m_name;
        public CameraGameMenu.CameraPos m_camera;
        public float m_waitTime;
        public GameObject[] m_objects;
        public float m_mechMagnetAngle;
        /// <summary>
        /// A negative height keeps the current body height. A magnet angle of about zero likewise
        /// leaves the angle unchanged.
        /// </summary>
        public float m_mechBodyHeight = -1;
        public bool m_mechJetsOn;
        public eMechWheels m_mechWheels;

        /// <summary>
        /// Records where each object ended up during its fade-in, so the fade-out can start from
        /// that position and scale.
        /// </summary>
        [HideInInspector] public Vector2[] m_cachedOffsets;
        [HideInInspector] public float[] m_cachedScales;
    }

    [ReorderableArray][SerializeField] List<CreditData> m_credits;

    public Action m_callbackOnComplete;

    /// <summary>
    /// Must be set through SetMech before a slide is shown, because each slide change calls into
    /// it.
    /// </summary>
    private MenuMech m_mech;

    /// <summary>
    /// Index of the slide being shown. Starting at -1 with a zero timer makes the first Update
    /// advance to slide 0.
    /// </summary>
    int m_curr = -1;
    float m_timer;
    Vector2 m_lerpOffset = Vector2.zero;
    Vector2 m_lerpOffsetStart = Vector2.zero;
    float m_lerpScaleStart = 1;
    float m_lerpScaleEnd = 1;
    float m_transitionTimer;

    public void SetMech(MenuMech mech)
    {
        m_mech = mech;
    }

    /// <summary>
    /// Resets playback and hides every credit object, so the sequence restarts from the beginning
    /// each time the object is enabled. The camera smoothing override set here is undone in
    /// OnDisable.
    /// </summary>
    void OnEnable()
    {
        m_curr = -1;
        m_timer = 0;
        foreach(CreditData data in m_credits)
        {
            data.m_cachedOffsets = new Vector2[data.m_objects.Length];
            data.m_cachedScales = new float[data.m_objects.Length];
            for (int i = 0; i < data.m_cachedScales.Length; ++i)
            {
                data.m_cachedScales[i] = 1;
            }
            Array.ForEach(data.m_objects, item =>
            {
                item.SetActive(false);
            });
        }
        CameraGameMenu.Get.SetSmoothingOverride(100, 1000);
    }

    private void OnDisable()
    {
        CameraGameMenu.Get.ResetSmoothingOverride();
    }

    void Update()
    {
        m_timer -= Time.deltaTime;
        if (SystemInput.GetMenuInputDown(eInputButton.MenuOk))
        {
            // Forces the advance check below to fire this frame, skipping the rest of the current
            // slide.
            m_timer = -1;
        }
        else
        if (SystemInput.GetMenuInputDown(eInputButton.MenuBack))
        {
            gameObject.SetActive(false);
            if (m_callbackOnComplete != null) m_callbackOnComplete();
        }
        if (m_timer < 0)
        {
            // The slide before the current one may still be visible from its fade-out, so it is
            // hidden before the index moves on. At index 0 there is no earlier slide.
            if (m_curr > 0)
            {
                Array.ForEach(m_credits[m_curr - 1].m_objects, item =>
                {
                    item.SetActive(false);
                });
            }
            m_curr++;
            if (m_curr >= m_credits.Count)
            {
                gameObject.SetActive(false);
                if (m_callbackOnComplete != null) m_callbackOnComplete();
            }
            else
            {
                CreditData data = m_credits[m_curr];
                m_timer = data.m_waitTime;
                m_transitionTimer = data.m_camera.m_lerpTime;
                Array.ForEach(data.m_objects, item =>
                {
                    item.SetActive(true);
                });

                if (data.m_mechBodyHeight >= 0)
                {
                    m_mech.MenuSetTargetHeight(data.m_mechBodyHeight);
                }
                if (!Utils.ApproximatelyZero(data.m_mechMagnetAngle))
                {
                    m_mech.MenuSetTargetMagnetAngle(data.m_mechMagnetAngle);
                }

                if (data.m_mechWheels == eMechWheels.Stop)
                {
                    m_mech.MenuSetControl(eControl.WheelsLeft, false);
                    m_mech.MenuSetControl(eControl.WheelsRight, false);
                }
                else if (data.m_mechWheels == eMechWheels.Left)
                {
                    m_mech.MenuSetControl(eControl.WheelsLeft, true);
                    m_mech.MenuSetControl(eControl.WheelsRight, false);
                }
                else if (data.m_mechWheels == eMechWheels.Right)
                {
                    m_mech.MenuSetControl(eControl.WheelsLeft, false);
                    m_mech.MenuSetControl(eControl.WheelsRight, true);
                }

                m_mech.MenuSetControl(eControl.ThrusterOn, data.m_mechJetsOn);

                // Records where the camera starts, so GetCameraTargetRatio can measure progress
                // toward the new target.
                m_lerpOffsetStart = CameraGameMenu.Get.GetCurrTargetOffset();
                Vector2 lerpOffsetEnd = data.m_camera.m_offset;
                m_lerpScaleStart = CameraGameMenu.Get.GetCamera().orthographicSize;
                m_lerpScaleEnd = data.m_camera.m_size;
                m_lerpOffset = lerpOffsetEnd - m_lerpOffsetStart;
                CameraGameMenu.Get.SetCameraTarget(data.m_camera);
            }
        }
        m_transitionTimer -= Time.deltaTime;

        float ratio = GetCameraTargetRatio();
        // Multiplying by 4 makes the cubic's argument reach 1 once the camera has covered a
        // quarter of its move.
        float fadeInRatio = Utils.EaseCubic(4 * ratio);
        float fadeOutRatio = Utils.EaseCubic(4 * (1 - ratio));

        if (m_credits.IsIndexValid(m_curr) && ratio < 1)
        {
            CreditData data = m_credits[m_curr];
            for (int i = 0; i < data.m_objects.Length; ++i)
            {
                GameObject obj = data.m_objects[i];
                TextMesh[] texts = obj.GetComponentsInChildren<TextMesh>(true);
                Array.ForEach(texts, item =>
                {
                    item.color = item.color.WithAlpha(fadeInRatio);
                });
                SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
                Array.ForEach(renderers, item =>
                {
                    item.color = item.color.WithAlpha(fadeInRatio);
                });
                Graphic[] graphics = obj.GetComponentsInChildren<Graphic>(true);
                Array.ForEach(graphics, item =>
                {
                    item.color = item.color.WithAlpha(fadeInRatio);
                });
                // New objects start offset by the camera move, converted with 540 over the current
                // orthographic size, and scaled by end size over start size. They settle to zero
                // offset and scale 1 as the ratio reaches 1.
                data.m_objects[i].transform.localPosition = Vector2.Lerp(m_lerpOffset * (540f / CameraGameMenu.Get.GetCamera().orthographicSize), Vector2.zero,
                   GetCameraTargetRatio());
                data.m_objects[i].transform.localScale = Vector2.one * Mathf.Lerp(m_lerpScaleEnd / m_lerpScaleStart, 1, GetCameraTargetRatio());
                data.m_cachedOffsets[i] = data.m_objects[i].transform.localPosition;
                data.m_cachedScales[i] = data.m_objects[i].transform.localScale.y;
            }
        }

        // The previous slide keeps animating until the camera arrives. It is then hidden and its
        // transform reset for the next time it is shown.
        if (m_credits.IsIndexValid(m_curr - 1))
        {
            CreditData data = m_credits[m_curr-1];
            if (ratio >= 1)
            {
                foreach (GameObject obj in data.m_objects)
                {
                    obj.SetActive(false);
                    obj.transform.localScale = Vector3.one;
                    obj.transform.localPosition = Vector3.zero;
                }
            }
            else
            {
                for (int i=0;i< data.m_objects.Length;++i)
                {
                    GameObject obj = data.m_objects[i];
                    TextMesh[] texts = obj.GetComponentsInChildren<TextMesh>(true);
                    Array.ForEach(texts, item =>
                    {
                        item.color = item.color.WithAlpha(fadeOutRatio);
                    });
                    SpriteRenderer[] renderers = obj.GetComponentsInChildren<SpriteRenderer>(true);
                    Array.ForEach(renderers, item =>
                    {
                        item.color = item.color.WithAlpha(fadeOutRatio);
                    });
                    Graphic[] graphics = obj.GetComponentsInChildren<Graphic>(true);
                    Array.ForEach(graphics, item =>
                    {
                        item.color = item.color.WithAlpha(fadeOutRatio);
                    });
                    // Moves in the direction opposite to the camera move, starting from where its
                    // fade-in stopped. Its scale goes from the cached value to start size over end
                    // size.
                    obj.transform.localPosition = Vector2.Lerp(data.m_cachedOffsets[i], -m_lerpOffset * (540f / CameraGameMenu.Get.GetCamera().orthographicSize), ratio);
                    obj.transform.localScale = Vector2.one * Mathf.Lerp(data.m_cachedScales[i], m_lerpScaleStart/m_lerpScaleEnd,ratio);
                }
            }
        }
    }

    /// <summary>
    /// Returns the current camera move's progress from 0 to 1. It is measured by size when the size
    /// changes, otherwise by distance covered, otherwise by elapsed transition time. Example: start
    /// size 5, end size 10 and current size 7.5 give (7.5-5)/(10-5) = 0.5.
    /// </summary>
    float GetCameraTargetRatio()
    {
        if (m_lerpScaleEnd - m_lerpScaleStart != 0)
        {
            return (CameraGameMenu.Get.GetCamera().orthographicSize - m_lerpScaleStart) / (m_lerpScaleEnd - m_lerpScaleStart);
        }
        else if(m_lerpOffset != Vector2.zero)
        {
            float lerpDistance = m_lerpOffset.magnitude;
            float currDistance = (CameraGameMenu.Get.GetCurrTargetOffset() - m_lerpOffsetStart).magnitude;
            return currDistance / lerpDistance;
        }
        else if (m_credits.IsIndexValid(m_curr))
        {
            // Only a slide whose camera keeps the same offset and size reaches this branch, so
            // time alone drives its fades.
            return 1f - m_transitionTimer / m_credits[m_curr].m_camera.m_lerpTime;
        }
        return 0;
    }
}
