using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ExtensionMethods
{
    public static class UIExtensionMethods
    {
        /// <summary>
        /// Sets the parent and stretch our child Selectable to fit inside a parent Selectable
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this Selectable child, Selectable parent, float padding = 0f)
        {
            SetParentAndStretch(child.GetComponent<RectTransform>(), parent.GetComponent<RectTransform>(), padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child Selectable to fit inside a parent graphic
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this Selectable child, Graphic parent, float padding = 0f)
        {
            SetParentAndStretch(child.GetComponent<RectTransform>(), parent.rectTransform, padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child Selectable to fit inside a parent rect transform
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this Selectable child, RectTransform parent = null, float padding = 0f)
        {
            SetParentAndStretch(child.GetComponent<RectTransform>(), parent, padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child graphic to fit inside a parent Selectable
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this Graphic child, Selectable parent, float padding = 0f)
        {
            SetParentAndStretch(child.rectTransform, parent.GetComponent<RectTransform>(), padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child graphic to fit inside a parent graphic
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this Graphic child, Graphic parent, float padding = 0f)
        {
            SetParentAndStretch(child.rectTransform, parent.rectTransform, padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child graphic to fit inside a parent rect transform
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent">If this is null, will not set the child's parent to stretch it to.</param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this Graphic child, RectTransform parent = null, float padding = 0f)
        {
            SetParentAndStretch(child.rectTransform, parent, padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child RectTransform to copy a parent RectTransform (if supplied)
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this UIBehaviour child,  RectTransform parent = null, float padding = 0f)
        {
            SetParentAndStretch(child.GetComponent<RectTransform>(), parent, padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child RectTransform to copy a parent graphic (if supplied)
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent">If this is null, will not set the child's parent to stretch it to.</param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this RectTransform child, Graphic parent = null, float padding = 0f)
        {
            SetParentAndStretch(child, parent != null ? parent.rectTransform : null, padding);
        }

        /// <summary>
        /// Sets the parent and stretch our child RectTransform to copy a parent RectTransform (if supplied)
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent">If this is null, will not set the child's parent to stretch it to.</param>
        /// <param name="padding"></param>
        public static void SetParentAndStretch(this RectTransform child, RectTransform parent = null, float padding = 0f)
        {
            if (parent != null)
            {
                // With a null parent, the child keeps its current parent and is only stretched
                // within it.
                child.SetParent(parent);
            }

            // The child is anchored to all four corners of its parent. The sizeDelta is then set
            // from the padding: a padding of 5 gives a sizeDelta of 10 on each axis, and a
            // negative padding shrinks the child.
            child.anchoredPosition = Vector2.zero; 
            child.anchorMin = Vector2.zero;
            child.anchorMax = Vector2.one;
            child.sizeDelta = new Vector2(padding * 2, padding * 2);
        }

        /// <summary>
        /// Check if the string we are passed is a valid indentifier, letters, numbers or underscores and does not start with a number.
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsValidIndentifier(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            // The first character is tested against a digits-only pattern, so a string starting
            // with a digit is rejected.
            var firstX = new Regex(@"^[0-9]*$");
            if (firstX.IsMatch(str.Substring(0, 1)))
            {
                return false;
            }

            // An empty match is impossible at this point, because empty strings were already
            // rejected above.
            var regex = new Regex(@"^[a-zA-Z0-9_]*$");
            return regex.IsMatch(str); 
        }
        
        /// <summary>
        /// Clone our rect transform so it has the same values and parent as another's.
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="other"></param>
        public static void CloneOther(this RectTransform rect, RectTransform other)
        {
            // The parent is set before the layout values are copied, so the copied values are read
            // relative to that same parent.
            rect.SetParent(other.parent);

            var pos = Vector3.zero;

            pos.x = other.anchoredPosition3D.x;
            pos.y = other.anchoredPosition3D.y;
            pos.z = other.anchoredPosition3D.z;
                    
            var pivot = Vector2.zero;
                    
            pivot.x = other.pivot.x;
            pivot.y = other.pivot.y;
                
            var anchorMin = Vector2.zero;
            
            anchorMin.x = other.anchorMin.x;
            anchorMin.y = other.anchorMin.y;
            
            var anchorMax = Vector2.zero;
                    
            anchorMax.x = other.anchorMax.x;
            anchorMax.y = other.anchorMax.y;
            
            var sizeDelta = Vector2.one;

            sizeDelta.x = other.sizeDelta.x;
            sizeDelta.y = other.sizeDelta.y;
                
            // Rotation is rebuilt from Euler angles, so it matches the source only up to
            // equivalent angle representations.
            var rotation = Quaternion.Euler(other.localRotation.eulerAngles);
                
            var scale = Vector3.one;

            scale.x = other.localScale.x;
            scale.y = other.localScale.y;
            scale.z = other.localScale.z;
                    
            rect.anchoredPosition3D = pos;
            rect.pivot = pivot;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.sizeDelta = sizeDelta;
            rect.localRotation = rotation;
            rect.localScale = scale;
        }

        /// <summary>
        /// Gets another component of the same type on the game object
        /// </summary>
        /// <param name="a">A monoBehaviour game object to match against</param>
        /// <typeparam name="T">Type of comonent to search for</typeparam>
        /// <returns>first component of type T which is not a</returns>
        public static T GetAnotherComponent<T>(this MonoBehaviour a)
        {
            var components = a.GetComponents<T>();
            
            for (int i = 0, iMax = components.Length; i < iMax; ++i)
            {
                var cast = components[i] as MonoBehaviour;
                // A component is skipped only if it is the very same instance as a. Other
                // components of a's type still qualify.
                if (a != cast)
                {
                    return components[i];
                }
            }

            // If no other component exists, the result is null for reference types.
            return default(T); 
        }
    }
}
