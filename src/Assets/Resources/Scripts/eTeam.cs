// The two team ids
public enum eTeam
{
    Team0 = 0,
    Team1 = 1
}
