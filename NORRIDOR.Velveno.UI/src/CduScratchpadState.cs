/*
 * Keeps the text of one scratchpad line, which is either keypad entry or a message. Typing over a
 * message replaces it, and clear wipes a message whole.
 */
namespace NORRIDOR.Velveno.UI
{
    // Scratchpad line state: keypad entry text or a displayed message.
    internal sealed class CduScratchpadState
    {
        public string Text { get; private set; } = string.Empty;
        public bool IsMessage { get; private set; }
        public void SetEntry(string text){ Text=text ?? string.Empty; IsMessage=false; }
        public void EnterText(string text){ if(string.IsNullOrEmpty(text)) return; SetEntry(IsMessage ? text : Text + text); }
        public void ShowMessage(string message){ Text=message ?? string.Empty; IsMessage=Text.Length>0; }
        /// <summary>
        /// Clear removes a whole message or the last entry character, so "ABC" becomes "AB"; an
        /// empty line stays empty.
        /// </summary>
        public void PressClear(){ Text = IsMessage || Text.Length==0 ? string.Empty : Text.Substring(0,Text.Length-1); IsMessage=false; }
    }
}
