/*
 * Stores the data typed as T, so passing data of another type makes SetData throw on the cast.
 */
using UnityEngine;

public abstract class AchievementGenericBase<T> : AchievementBase where T : AchievementData
{
    public override void SetData( AchievementData data )
    {
        m_data = ( T )data;
    }

    public override AchievementData GetData()
    {
        return m_data;
    }

    protected T m_data = null;
}
