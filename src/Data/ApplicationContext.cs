/*
 * Sets up a sync-backed entity context that exposes writeable link containers and readable links,
 * and keeps the containers' Index values in order. Initialize must run before either collection is
 * read, since it registers the types, fetches both collections and then attaches the add and
 * remove handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Stasy;

namespace Zalsabex.RocketLaunch.Data
{
    using Zalsabex.Stasy.SyncProvider;

    public class ApplicationContext : EntityContext
    {
        public ApplicationContext(ISyncProvider syncProvider)
            : base(syncProvider)
        {
        }

        public CompositeCollection<LinkContainer> LinkContainers { get; private set; }

        public IEnumerable<Link> Links { get; private set; }

        public void Initialize()
        {
            this.RegisterType<Link>();
            this.RegisterType<LinkContainer>();
            
            LinkContainers = GetWriteableCollection<LinkContainer>();
            Links = GetReadableCollection<Link>();
            LinkObjects();

            // A new container gets the current highest Index plus one, or 1 when the collection is
            // empty; for example, indices 1, 2, 5 give 6.
            LinkContainers.BeforeAdd += (s, e) =>
            {
                if(LinkContainers.Any())
                    e.Entity.Index = LinkContainers.Max(it => it.Index) + 1;
                else
                    e.Entity.Index = 1;
            };

            // Renumbers the other containers 1..n in their existing order before removal, so
            // indices 1, 2, 3 with 2 removed become 1, 2.
            LinkContainers.BeforeRemove += (s, e) =>
                {
                    int i = 1;
                    foreach (var lc in LinkContainers.Where(it => it != e.Entity).OrderBy(it => it.Index))
                    {
                        lc.Index = i;
                        ++i;
                    }
                };
        }
    }
}
