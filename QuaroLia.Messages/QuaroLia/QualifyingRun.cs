namespace QuaroLia
{
    ///<summary>

        /// One qualifying lap on a set of tyres
        ///
        ///</summary>
    public struct QualifyingRun
    {
        public ETyreType Tyres;
        public float Time;

        public QualifyingRun(ETyreType tyres, float time)
        {
            Tyres = tyres;
            Time = time;
        }
    }
}
