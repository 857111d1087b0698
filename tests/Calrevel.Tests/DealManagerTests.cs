using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Calrevel.Common.FBPriceBook;
using Calrevel.Deals.Client;
using Calrevel.Deals.Data;
using Xunit;

namespace Calrevel.Tests
{
    public class DealManagerTests
    {
        static DealData Combo()
        {
            return new DealData().Deal("COMBO")
                .Ticket("COMBO", 1, 1, 1, 1, 8m)
                .Item("COMBO", 2, 21, "POP", 1, 1, 1, 3m);
        }

        [Fact]
        public void AddingItemsAppliesTheBestDeal()
        {
            DealManager manager = Combo().Load();
            int applied = 0;
            manager.DealsApplied += (s, e) => applied++;
            OrderItem ticket = Line.Ticket("FILM", 10m);
            OrderItem popcorn = Line.Concession("POP", 5m);

            Assert.True(manager.AddItem(ticket));
            Assert.Empty(manager.ActiveDeals);
            Assert.Equal(new[] { "COMBO" }, Line.Of(ticket).Available);

            manager.AddItems(new[] { popcorn });

            Assert.Equal(1, applied);
            Deal deal = Assert.Single(manager.ActiveDeals);
            Assert.Equal("COMBO", deal.Code);
            Assert.Same(deal, Line.Of(ticket).Deal);
            Assert.Equal(8m, Line.Of(ticket).Price);
            Assert.Equal(3m, Line.Of(popcorn).Price);
            Assert.Equal(3m, popcorn.DealPrice);
            Assert.False(manager.AddItem(popcorn));
            Assert.False(manager.AddItem(null));
            Assert.Equal(2, manager.AvailableItems.Count);
        }
    }
}
