namespace QuaroLia
{
    using UnityEngine;

    ///<summary>

        /// Binds the race library, which has no engine behind it, to the engine: its log lines
        /// (HDebug) go to the engine's log
        ///
        ///</summary>
    public class QuaroLiaNetStandardDLLBinder
    {
        public QuaroLiaNetStandardDLLBinder()
        {
            HDebug.Output = message => Debug.Log(message);
        }
    }
}
