/*
 * Fills the UI elements of one object by string id. FieldBindings write a formatted value to text
 * and image components, AnimationBindings set an Animator bool, and Set sends a value to the
 * bindings whose id matches.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIGenericItem : MonoBehaviour
{
    [System.Serializable]
    public class FieldBinding
    {
        public string Id;
        public string TextFormat;
        public ZalnoviaText Text;
        public ZalnoviaTextPro TextPro;
        public ZalnoviaImage Image;

        /// <summary>
        /// The same value goes to every assigned component, so one binding can drive plain text,
        /// TMP text and an image together.
        /// </summary>
        public void Show(object value, GameObject context = null)
        {
            // An empty format is replaced with "{0}" in the field itself, so later calls reuse it.
            if (string.IsNullOrEmpty(TextFormat))
            {
                TextFormat = "{0}";
            }

            if (Text != null)
            {
                Text.text = string.Format(TextFormat, value);
            }

            if (TextPro != null)
            {
                TextPro.text = string.Format(TextFormat, value);
            }

            if (Image != null)
            {
                if (value is Sprite)
                {
                    Image.sprite = value as Sprite;
                }
                else if (value is Texture2D)
                {
                    Texture2D tex = value as Texture2D;
                    // A Texture2D is wrapped in a new sprite that covers the whole texture with a
                    // centred pivot. A string is treated as a Resources path to such a texture.
                    Image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
                }
                else if (value is string)
                {
                    string texName = value.ToString();
                    Texture2D tex = Resources.Load(texName) as Texture2D;
                    if (tex != null)
                    {
                        Image.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), Vector2.one * 0.5f);
                    }
                    else
                    {
                        Debug.LogWarning("Trying to load a missing texture: " + texName, context);
                    }
                }
                else if (value == null)
                {
                    Debug.LogWarning("NULL value provided for Binding item: " + Id, context);
                }
                else
                {
                    Debug.LogWarning("Wrong type provided for Binding item [" + Id + "]: " + value.GetType(), context);
                }
            }
        }
    }

    [System.Serializable]
    public class AnimationBinding
    {
        public string Id;
        public Animator Animator;
        public string BoolName;

        public void Show(bool value, GameObject context = null)
        {
            if (Animator != null)
            {
                Animator.SetBool(BoolName, value);
            }
            else
            {
                Debug.LogWarning("No Animator attached to bound animation: " + Id, context);
            }
        }
    }

    [SerializeField]
    FieldBinding[] m_boundFields= new FieldBinding[0];
    [SerializeField]
    AnimationBinding[] m_boundAnimations = new AnimationBinding[0];

    public bool Set(string id, object value)
    {
        bool found = false;
        // Only the first field with the id is updated, but the second loop still runs, so an
        // animation binding with the same id is updated too.
        foreach (FieldBinding field in m_boundFields)
        {
            if (field.Id == id)
            {
                field.Show(value, gameObject);
                found = true;
                break;
            }
        }

        foreach (AnimationBinding animation in m_boundAnimations)
        {
            if (animation.Id == id)
            {
                // The value is unboxed to bool, so a non-bool value for an animation id throws
                // InvalidCastException.
                animation.Show((bool)value, gameObject);
                found = true;
                break;
            }
        }

        if (!found)
        {
            Debug.LogWarning("Trying to set an unbound item: " + id);
        }

        // True when at least one binding matched; otherwise a warning is logged and false is
        // returned.
        return found;
    }
}
