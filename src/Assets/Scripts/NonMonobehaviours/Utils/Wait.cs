/*
 * Hands out coroutine yield instructions: end-of-frame waits share one cached instance, while
 * timed waits are made fresh on each call.
 */
using UnityEngine;

// Yield instructions for coroutines
public static class Wait
{
    private static readonly WaitForEndOfFrame m_endOfFrame = new WaitForEndOfFrame();

    public static WaitForEndOfFrame ForEndOfFrame()
    {
        return m_endOfFrame;
    }

    public static WaitForSeconds ForTime( float seconds )
    {
        return new WaitForSeconds( seconds );
    }
}
