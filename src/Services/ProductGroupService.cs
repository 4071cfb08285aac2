/*
 * Builds the tree of root product groups shown for the terminal and marks each group's selection
 * from the plugin configuration. Groups with no product in a menu section of the host terminal
 * group are dropped. The tree stays cached until the configuration changes. ProductsAvailable uses
 * the selected groups to keep only those kitchen items whose product belongs to them.
 */
using Microsoft.Extensions.Caching.Memory;
using Plugin.App.Extensions;
using Plugin.App.Interfaces;
using Plugin.App.Models;
using Plugin.Sdk.Extensions;
using Plugin.Sdk.Services;
using Resto.Front.Api.Data.Assortment;
using Resto.Front.Api.Data.Common;
using Resto.Front.Api.Data.Kitchen;
using Resto.Front.Api.Data.Organization.Sections;
using Serilog;
using Splat;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LazyCache;
using ILogger = Serilog.ILogger;

namespace Plugin.App.Services
{
  public sealed class ProductGroupService : IProductGroupService
  {
    #region Fields & Properties...

    private readonly ConfigurationService<PluginConfiguration> configurationService;
    private readonly Resto.Front.Api.IOperationService operationService;
    /// <summary>
    /// Holds the group tree under a fixed key and, separately, each selected group's child products
    /// under that group's id string.
    /// </summary>
    private readonly IAppCache cache;
    private readonly ILogger logger;

    #endregion Fields & Properties...

    public ProductGroupService(ConfigurationService<PluginConfiguration> configurationService, Resto.Front.Api.IOperationService operationService, IAppCache cache, ILogger logger)
    {
      this.configurationService = configurationService;
      this.operationService = operationService;
      this.cache = cache;
      this.logger = logger;
      // The saved selection applies from the next kitchen order on
      configurationService.Changed.Subscribe(_ => cache.Remove("Terminal Product Groups"));
    }

    /// <summary>
    /// The config argument only matters when the cached tree has to be built; on a cache hit it is
    /// ignored.
    /// </summary>
    public List<ProductGroupCheckboxModel> GetProductGroups(PluginConfiguration config = null)
    {
      var productGroups = cache.GetOrAdd("Terminal Product Groups", entry =>
      {
        var stopWatch = new Stopwatch();
        stopWatch.Start();
        try
        {
          config = config ?? configurationService.Get();

          var sections = operationService.GetTerminalsGroupRestaurantSections(operationService.GetHostTerminalsGroup());

          // Only groups without a parent start the tree; FilterProductGroupsBySections then prunes
          // each root and its subgroups in place.
          return operationService.GetProductGroups()
                                 .Where(x => x.TryGetParent() == null)
                                 .Select(x => new ProductGroupCheckboxModel(x, config.ProductGroups, operationService))
                                 .Where(x => FilterProductGroupsBySections(x, sections))
                                 .ToList();
        }
        catch (Exception ex)
        {
          logger.Error(ex, $"Ошибка при выполнении метода {nameof(GetProductGroups)}: {{Error}}", ex.Message);
          // The empty fallback is not kept, so the next call tries again
          cache.Remove("Terminal Product Groups");

          return new List<ProductGroupCheckboxModel>();
        }
        finally
        {
          stopWatch.Stop();
          // Runs in finally, so elapsed time is logged for every build, failed or not, but not on
          // cache hits.
          logger.Information($"Метод {nameof(GetProductGroups)} выполнялся {{ElapsedMilliseconds}} ms", stopWatch.ElapsedMilliseconds);
        }
      });

      // Callers get new model instances built from the cached ones rather than the cached objects
      // themselves.
      return productGroups
             .Select(x => new ProductGroupCheckboxModel(x))
             .ToList();
    }

    public IReadOnlyList<IKitchenOrderCookingItem> ProductsAvailable(IReadOnlyList<IKitchenOrderCookingItem> kitchenItems)
    {
      try
      {
        if (!kitchenItems.Any())
        {
          return Array.Empty<IKitchenOrderCookingItem>();
        }

        // Walks the whole flattened tree, not only roots, and collects the product ids of every
        // selected group into a hash set for fast lookups.
        var products = GetProductGroups()
                       .SelectMany(s => s.Flatten())
                       .Where(q => q.Selected)
                       .SelectMany(s => cache.GetOrAdd(s.Id.ToString(), entry =>
                        {
                          var productGroup = operationService.GetProductGroupById(s.Id);
                          return operationService.GetChildProductsByProductGroup(productGroup);
                        }))
                       .Select(s => s.Id)
                       .ToHashSet();

        var result = new List<IKitchenOrderCookingItem>();
        // Plain items match on their product and compound items on their primary component's
        // product; the result lists matching plain items before compound ones.
        result.AddRange(kitchenItems.OfType<IKitchenOrderProductItem>()
                                    .Where(item => products.Contains(item.Product.Id)));
        result.AddRange(kitchenItems.OfType<IKitchenOrderCompoundItem>()
                                    .Where(item => products.Contains(item.PrimaryComponent.Product.Id)));

        return result;
      }
      catch (Exception exception)
      {
        logger.WithoutSentry().Warning(exception, "Failed getting products available");
        return new List<IKitchenOrderCookingItem>();
      }
    }

    /// <summary>
    /// Recursive and mutating: a group is kept if one of its direct child products is in one of the
    /// sections, or if any subgroup survives. A group with no qualifying products but one
    /// qualifying subgroup stays, with only that subgroup left as its child.
    /// </summary>
    private bool FilterProductGroupsBySections(ProductGroupCheckboxModel productGroup, IReadOnlyList<IRestaurantSection> sections)
    {
      var productGroupData = operationService.GetProductGroupById(productGroup.Id);

      var isAnyProductFromSection = productGroupData.TryGetChildProducts()?.Any(p => operationService.GetIncludedInMenuSectionsByProduct(p)?.Intersect(sections)?.Any() == true) == true;

      var filteredChildren = productGroup.Children.Where(x => FilterProductGroupsBySections(x, sections)).ToList();

      productGroup.Children.Clear();
      foreach (var child in filteredChildren)
      {
        productGroup.Children.Add(child);
      }

      return isAnyProductFromSection || filteredChildren.Any();
    }
  }
}
