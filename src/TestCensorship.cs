using UnityEngine;
using System.Collections.Generic;

public class TestCensorship : MonoBehaviour
{
    private string message = "This is some Text With SweaRing Word";
    private string[] censoredWord = new string[] { "swearing", "word", "is" };
    public List<Vector2> chunksToCensore = new List<Vector2>();

    /* x - start index
     * y - end index
     */

    private char censoreSymbol = '*';

    void Start()
    {
        chunksToCensore.Clear();

        print("Original message: " + message);
        string lower = message.ToLower();
        for (int i = 0; i < censoredWord.Length; i++)
        {
            // Search order: the word with spaces on both sides, then with a leading space, then
            // with a trailing space. Only the first occurrence of each word is masked.
            int startIndex = lower.IndexOf(" " + censoredWord[i] + " ");
            if (startIndex > -1) //if find - just increase 1
                startIndex++;
            else //if not found - search at the end
            {
                // A leading-space match can also be the start of a longer word, e.g. " is" inside
                // " island".
                startIndex = lower.IndexOf(" " + censoredWord[i]);
                if (startIndex > -1) //if found at end
                    startIndex++;
                else //if not - search at the begin
                    startIndex = lower.IndexOf(censoredWord[i] + " ");
            }
            if (startIndex > -1) //if found - add to chunks list
                chunksToCensore.Add(new Vector2(startIndex, startIndex + censoredWord[i].Length));
        }

        //now simple replace from chunks list
        char[] chars = message.ToCharArray();
        for (int i = 0; i < chunksToCensore.Count; i++) //each chunk
        {
            for (int j = (int)chunksToCensore[i].x; j < chunksToCensore[i].y; j++) //each char in chunk
                chars[j] = censoreSymbol;
        }
        message = new string(chars);
        print("Censored message: " + message);
    }

    void Update()
    {

    }
}
