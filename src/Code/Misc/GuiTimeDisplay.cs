using UnityEngine;
using UnityEngine.UI;

// Handy class for making a segement display of the time from a collection of numeral objects.
public class GuiTimeDisplay : MonoBehaviour
{
    [SerializeField]
    private Text[] m_numerals;

    // Set the time from a maxium length string. Note that left and right align is determined by order of numerals in editor.
    public void SetTime(string timeChars)
    {
        if (m_numerals == null)
            return;

        // Fills from the last numeral backwards, so text is right-aligned: "93" on four numerals
        // shows 0,0,9,3. Leading characters beyond the numeral count are dropped.
        var numQueries = m_numerals.Length;
        var queryIndex = timeChars.Length - 1;
        for(var i=numQueries-1;i>=0;i--)
        {
            if(queryIndex < 0)
            {
                // Pad with 0's until all numerals are displayed.
                m_numerals[i].text = "0";
            }
            else
            {
                m_numerals[i].text = timeChars[queryIndex].ToString();
            }
            queryIndex--;
        }
    }
    public void SetColor(Color col)
    {
        if (m_numerals == null)
            return;

        foreach(var numeral in m_numerals)
        {
            numeral.color = col;
        }
    }
}
