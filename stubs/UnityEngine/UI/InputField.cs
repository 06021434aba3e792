// Stand-in for Unity's UI (UnityEngine.UI.InputField): a text entry. No keyboard: a host or a test
// types by setting text.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        [SerializeField] string m_Text = "";

        public string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
