/// <summary>
/// Serializable camera shake settings; intensity defaults to 1 and falloff to 0.15.
/// </summary>
[System.Serializable]
public class CameraShakeData
{
    public float m_duration;
    public float m_intensity = 1f;
    public float m_falloff = 0.15f;
}
