using UnityEngine;

// What scripts need from the active game camera (CameraGame in game scenes, CameraGameMenu in the menu)
public interface ICameraGame
{
    Transform transform { get; }
    Camera GetCamera();
    Vector2 GetParallaxScale();
    void Shake( float intensity, float duration = 0f, float falloff = 0.15f );
}
