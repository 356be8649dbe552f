// The kinds of data a Replayable records, in stream order (bit i of its mask). Active must be first.
// Count is the number of sampled kinds (SystemReplay makes a stream for each of mask bits 0-9);
// Pool and Wave are flags past them that are never sampled.
public enum eReplayData
{
    Active,
    PositionX,
    PositionY,
    Angle,
    Scale,
    FlipX,
    FlipY,
    Sprite,
    Event,
    CustomFloat,
    Count,
    Pool = Count,
    Wave
}
