// Stand-in for System.Web.UI.WebControls.EntityDataSource (System.Web.Entity.dll: not in Mono, served by no
// registry): creates the context named by ContextTypeName and returns the rows of its set EntitySetName.
using System.Collections;
using System.Linq;
using System.Web.Compilation;

namespace System.Web.UI.WebControls
{
    public class EntityDataSource : DataSourceControl
    {
        public String ContextTypeName { get; set; }
        public String EntitySetName { get; set; }

        protected override DataSourceView GetView(String viewName)
        {
            return new EntitySetView(this, viewName);
        }

        private class EntitySetView : DataSourceView
        {
            private readonly EntityDataSource owner;

            public EntitySetView(EntityDataSource owner, String viewName) : base(owner, viewName)
            {
                this.owner = owner;
            }

            protected override IEnumerable ExecuteSelect(DataSourceSelectArguments arguments)
            {
                using (IDisposable context = (IDisposable)Activator.CreateInstance(BuildManager.GetType(owner.ContextTypeName, true)))
                {
                    // Select arguments are ignored here, so there is no paging or sorting, unlike
                    // the real control.
                    return ((IEnumerable)context.GetType().GetProperty(owner.EntitySetName).GetValue(context)).Cast<Object>().ToList();
                }
            }
        }
    }
}
