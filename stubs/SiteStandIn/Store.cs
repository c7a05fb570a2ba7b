// Stand-in for the real-estate websites: the listings one site holds.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

namespace SiteStandIn
{
    public class Listing
    {
        public int Id { get; set; }

        public bool Sell { get; set; }

        /// <summary>Every posted field by name.</summary>
        public NameValueCollection Fields { get; set; }

        public List<PostedFile> Images { get; set; }

        public DateTime Refreshed { get; set; }
    }

    public class Store
    {
        private readonly List<Listing> _listings = new List<Listing>();
        private int _nextId = 1000;

        public List<Listing> All
        {
            get { lock (_listings) return _listings.ToList(); }
        }

        /// <summary>Stores the fields and images under a new id.</summary>
        public Listing Add(bool sell, NameValueCollection fields, List<PostedFile> images = null)
        {
            lock (_listings)
            {
                Listing listing = new Listing { Id = ++_nextId, Sell = sell, Fields = new NameValueCollection(fields), Images = images ?? new List<PostedFile>(), Refreshed = DateTime.Now };
                _listings.Add(listing);
                return listing;
            }
        }

        public Listing Find(string id)
        {
            lock (_listings) return _listings.FirstOrDefault(l => l.Id.ToString() == id);
        }

        public bool Remove(string id)
        {
            lock (_listings) return _listings.RemoveAll(l => l.Id.ToString() == id) > 0;
        }

        public bool Refresh(string id)
        {
            Listing listing = Find(id);
            if (listing != null)
                listing.Refreshed = DateTime.Now;
            return listing != null;
        }
    }
}
