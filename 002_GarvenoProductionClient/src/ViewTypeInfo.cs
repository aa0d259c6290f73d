using System;

namespace Garveno.ProductionClient
{
    /// <summary>
    /// One view that a panel switches to: its name (kept in settings), title, type and tag. View
    /// holds the one instance of ViewType, made when first shown.
    /// </summary>
    public class ViewTypeInfo
    {
        private object view;

        public string Name { get; set; }

        public string Title { get; set; }

        public Type ViewType { get; set; }

        public object Tag { get; set; }

        public object View => view ??= ViewType == null ? null : Activator.CreateInstance(ViewType);
    }
}
