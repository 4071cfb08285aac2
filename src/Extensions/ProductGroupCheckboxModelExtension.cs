/*
 * Flattens a tree of product-group checkbox models into one sequence, with each node listed before
 * its descendants.
 */
using System.Collections.Generic;
using System.Linq;
using Plugin.App.Models;

namespace Plugin.App.Extensions
{
    public static class ProductGroupCheckboxModelExtension
    {
        /// <summary>
        /// The node followed by all its descendants.
        /// </summary>
        public static IEnumerable<ProductGroupCheckboxModel> Flatten(this ProductGroupCheckboxModel group)
        {
            // Children that is null counts as no children, so a leaf yields only itself. The walk
            // is pre-order: A with children B (which holds C) and D gives A, B, C, D.
            return new[] { group }.Concat(group.Children?.SelectMany(child => child.Flatten()) ?? []);
        }
    }
}
