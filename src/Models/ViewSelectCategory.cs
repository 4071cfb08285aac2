/*
 * Plain name, id and selection flag for one category entry; its properties raise no change
 * notifications.
 */
using System;

namespace Plugin.App.Models
{
    public class ViewSelectCategory
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public bool IsSelected { get; set; }
    }
}
