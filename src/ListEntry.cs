namespace moBlog
{
    using Google.GData.Client;
    /// <summary>
    /// Wraps an Atom entry. 
    /// </summary>
    public class ListEntry
    {
        /// <summary>
        /// The wrapped Atom entry; it may be null, since neither the constructor nor the setter
        /// checks it.
        /// </summary>
        private AtomEntry entry;

        /// <summary>
        /// public property Entry. 
        /// </summary>
        public AtomEntry Entry
        {
            get
            {
                return this.entry;
            }
            set
            {
                this.entry = value;
            }
        }


        /// <summary>
        /// Inits a ListEntry.
        /// </summary>
        /// <param name="entry">An Atom entry.</param>
        public ListEntry(AtomEntry entry)
        {
            this.entry = entry;
        }
    }
}
