/*
 * Builds a tree of product groups for a checkbox list, with each node marked selected when its id
 * is in the saved id list. The recursive constructor walks child groups through the operation
 * service. The copy constructor deep-clones a tree, giving nodes that can change without touching
 * the original. [Reactive] properties raise change notifications for bound views.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Resto.Front.Api;
using Resto.Front.Api.Data.Assortment;
using ReactiveUI;
using ReactiveUI.SourceGenerators;

namespace Plugin.App.Models
{
    public partial class ProductGroupCheckboxModel : ReactiveObject
    {
        [Reactive]
        public partial string Name { get; set; }
        [Reactive]
        public partial Guid Id { get; set; }
        [Reactive]
        public partial Guid ParentId { get; set; }
        [Reactive]
        public partial bool Selected { get; set; }
        [Reactive]
        public partial ObservableCollection<ProductGroupCheckboxModel> Children { get; set; }

        /// <summary>
        /// Leaves Children null; the copy constructor treats a null Children as an empty list.
        /// </summary>
        public ProductGroupCheckboxModel()
        {
            
        }

        /// <summary>
        /// Группы с подгруппами
        /// </summary>
        public ProductGroupCheckboxModel(IProductGroup productGroup, List<Guid> selectedIds, IOperationService operationService)
        {
            Name = productGroup.Name;
            Id = productGroup.Id;
            // A null selectedIds list leaves every node unselected instead of throwing.
            Selected = selectedIds?.Contains(productGroup.Id) == true;
            // Recursion passes the same id list and service to each child, so the whole subtree
            // under productGroup is built at once; ParentId is not set here and stays Guid.Empty.
            Children = new ObservableCollection<ProductGroupCheckboxModel>(operationService.TryGetChildGroupsByProductGroup(productGroup).ToList().Select(x => new ProductGroupCheckboxModel(x, selectedIds, operationService)));
        }

        /// <summary>
        /// Копия
        /// </summary>
        public ProductGroupCheckboxModel(ProductGroupCheckboxModel original)
        {
            Id = original.Id;
            Name = original.Name;
            Selected = original.Selected;
            ParentId = original.ParentId;
            // Each child is copied into a new node, so the copy's collection holds distinct
            // objects rather than shared ones.
            Children = new ObservableCollection<ProductGroupCheckboxModel>(original.Children?.Select(child => new ProductGroupCheckboxModel(child)) ?? Enumerable.Empty<ProductGroupCheckboxModel>());
        }
    }
}
