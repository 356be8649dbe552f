// Mask form of eReplayData (bit = 1 << kind), for the inspector and SystemReplay's per-object data
[System.Flags]
public enum eReplayDataMask
{
    Active = 1 << (int)eReplayData.Active,
    PositionX = 1 << (int)eReplayData.PositionX,
    PositionY = 1 << (int)eReplayData.PositionY,
    Angle = 1 << (int)eReplayData.Angle,
    Scale = 1 << (int)eReplayData.Scale,
    FlipX = 1 << (int)eReplayData.FlipX,
    FlipY = 1 << (int)eReplayData.FlipY,
    Sprite = 1 << (int)eReplayData.Sprite,
    Event = 1 << (int)eReplayData.Event,
    CustomFloat = 1 << (int)eReplayData.CustomFloat,
    Pool = 1 << (int)eReplayData.Pool,
    Wave = 1 << (int)eReplayData.Wave
}
