// The physics layers the code names, by Unity layer number (Player tests layer 4 for water,
// GoalTrigger's sensors look for the ball on layer 17, MechBreakablePart moves broken parts to layer 14)
public enum eLayers
{
    Water = 4,
    Level = 8,
    Environment = 9,
    MechWheel = 12,
    MechWheelStatic = 13,
    BallCollide = 16,
    Ball = 17
}
