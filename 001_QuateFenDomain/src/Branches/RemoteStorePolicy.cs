using System.Collections.Generic;
using System.Linq;
using QuateFen.Domain.DTOs;

namespace QuateFen.Domain.Branches
{
    /// <summary>
    /// Branch policy for reading the Web API catalog. The transport can still download
    /// the complete JSON payload, but inactive/blank store rows and unlinked products must
    /// not enter the branch UI. Pure.
    /// </summary>
    public static class RemoteStorePolicy
    {
        /// <summary>
        /// Null input and null rows are dropped, as are deleted rows and ids of zero or below.
        /// Sorting by ID makes the first element stable, which DefaultStoreId relies on.
        /// </summary>
        public static List<StoreSyncDto> Live(IEnumerable<StoreSyncDto> stores)
        {
            return (stores ?? Enumerable.Empty<StoreSyncDto>())
                .Where(s => s != null && !s.Deleted && s.ID > 0)
                .OrderBy(s => s.ID)
                .ToList();
        }

        /// <summary>The first live store's id; 0 when no live store exists.</summary>
        public static int DefaultStoreId(IEnumerable<StoreSyncDto> stores)
        {
            var live = Live(stores);
            return live.Count == 0 ? 0 : live[0].ID;
        }

        /// <summary>
        /// When several live links exist for the same product and store, the one with the highest
        /// Id wins. Null means no live link, which is different from an amount of 0.
        /// </summary>
        public static decimal? Available(IEnumerable<StoreProductSyncDto> links, int productId, int storeId)
        {
            return (links ?? Enumerable.Empty<StoreProductSyncDto>())
                .Where(x => x != null && !x.Deleted && x.Product_ID == productId && x.Store_ID == storeId)
                .OrderByDescending(x => x.Id)
                .FirstOrDefault()?.Amount;
        }

        public static List<ProductSyncDto> ProductsIn(IEnumerable<ProductSyncDto> products,
            IEnumerable<StoreProductSyncDto> links, int storeId)
        {
            // The set of product ids linked to the store; deleted links do not count. A product
            // with no live link for this store is left out, even when the product itself is live.
            var ids = new HashSet<int>(
                (links ?? Enumerable.Empty<StoreProductSyncDto>())
                    .Where(x => x != null && !x.Deleted && x.Store_ID == storeId)
                    .Select(x => x.Product_ID));
            return (products ?? Enumerable.Empty<ProductSyncDto>())
                .Where(p => p != null && !p.Deleted && ids.Contains(p.ID))
                .OrderBy(p => p.Name).ToList();
        }

        /// <summary>Null availability means the branch has no stock record for this store — no warning.</summary>
        public static bool OverStock(decimal? available, decimal qty)
        {
            return available.HasValue && qty > available.Value;
        }
    }
}
