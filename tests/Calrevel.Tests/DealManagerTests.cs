/*
 * Exercises DealManager end to end. Each test builds deal tables with DealData, loads them, rings
 * up order items and checks which deals end up active and what each item costs. Items come from
 * the Line helpers, and Line.Of reads back what the engine recorded on an item's binding, such as
 * its deal, price, offered deals and updates. The assertions fix the behaviour a change to the
 * engine must keep, including event order, limits, voucher deals, manual deals and serialisation.
 */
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
        /// <summary>
        /// The shared combo: one ticket of any film at a fixed 8 in group 1, plus one POP at a
        /// fixed 3 in group 2. A ticket at 10 and a popcorn at 5 therefore drop to 8 and 3.
        /// </summary>
        static DealData Combo()
        {
            return new DealData().Deal("COMBO")
                .Ticket("COMBO", 1, 1, 1, 1, 8m)
                .Item("COMBO", 2, 21, "POP", 1, 1, 1, 3m);
        }

        /// <summary>
        /// Sums the deal price of every item still in the order.
        /// </summary>
        static decimal Total(DealManager manager)
        {
            return manager.AvailableItems.Sum(i => i.DealPrice);
        }

        /// <summary>
        /// Clone copies the schema but no rows, and the loop drops every table from position count
        /// on. A count of 1 keeps only DealTypes; 2 also keeps TicketTypes.
        /// </summary>
        static DataSet Tables(DataSet set, int count)
        {
            DataSet copy = set.Clone();
            while (copy.Tables.Count > count)
            {
                copy.Tables.RemoveAt(count);
            }
            return copy;
        }

        [Fact]
        public void LoadsDealTypesWithAndWithoutAPriceBook()
        {
            // Type 7 puts the value 1 in Item_curRetailPrice and names POP as the discount item.
            DealData data = new DealData().Deal("OFF")
                .Component("OFF", 1, 11, DealData.Price(7, 1m, "DiscountItemId", "POP", "Class_strCode", "FOOD",
                    "PromotionDG_intMinimumRequired", 1, "PromotionDG_intMaximumAvailable", 1, "Promotion_strRptCode", "R7"));
            clsPriceBook priceBook = new clsPriceBook();
            priceBook.SetItemPrice("DRINK", 2m);
            priceBook.SetItemPrice("POP", 4.5m);

            // The same DealData is loaded twice: once without a price book and once with one.
            Component withoutBook = data.Load().DealTypes["OFF"].Groups[0].Components[0];
            Component withBook = data.Load(priceBook).DealTypes["OFF"].Groups[0].Components[0];

            Assert.Equal(DeductionType.FixedValueOff, withBook.DiscountType);
            Assert.Equal("R7", withBook.ReportCode);
            // Without a book, the stored 1 is taken off, so 10 gives 9; with the book, POP's price
            // of 4.5 is taken off instead, so 10 gives 5.5.
            Assert.Equal(9m, withoutBook.GetDiscountedValue(10m, 2));
            Assert.Equal(5.5m, withBook.GetDiscountedValue(10m, 2));
        }

        [Fact]
        public void AMissingResultSetThrows()
        {
            DealData data = Combo();

            // All three result sets must be present: with only one or two tables, loading throws
            // DataException.
            Assert.Throws<DataException>(() => new DealManager().LoadDealTypes(Tables(data.Set, 1).CreateDataReader(), null));
            Assert.Throws<DataException>(() => new DealManager().LoadDealTypes(Tables(data.Set, 2).CreateDataReader(), null));
        }

        [Fact]
        public void DropsDealTypesWithoutGroupsAndSeasonPassesWithoutTicketTypes()
        {
            // EMPTY has no group, PASS is a season pass with a ticket group but no TicketTypes
            // row, and the UNKNOWN component names no deal row; only COMBO should load.
            DealData data = Combo().Deal("EMPTY")
                .Deal("PASS", "PromotionH_strDealType", "S").Ticket("PASS", 5, 1, 1, 1, 0m)
                .Item("UNKNOWN", 6, 61, "POP", 1, 1, 1, 1m);

            DealManager manager = data.Load();

            Assert.Equal(new[] { "COMBO" }, manager.DealTypes.Select(d => d.Code));
        }

        [Fact]
        public void AddingItemsAppliesTheBestDeal()
        {
            DealManager manager = Combo().Load();
            int applied = 0;
            // Counts DealsApplied events; the popcorn completing the combo should raise it once.
            manager.DealsApplied += (s, e) => applied++;
            OrderItem ticket = Line.Ticket("FILM", 10m);
            OrderItem popcorn = Line.Concession("POP", 5m);

            // A ticket alone can't complete COMBO, so nothing is active, yet COMBO is listed as
            // available on the ticket's line.
            Assert.True(manager.AddItem(ticket));
            Assert.Empty(manager.ActiveDeals);
            Assert.Equal(new[] { "COMBO" }, Line.Of(ticket).Available);

            manager.AddItems(new[] { popcorn });

            Assert.Equal(1, applied);
            Deal deal = Assert.Single(manager.ActiveDeals);
            Assert.Equal("COMBO", deal.Code);
            Assert.Same(deal, Line.Of(ticket).Deal);
            // The ticket's line gets 8 and the popcorn's gets 3, and the popcorn's DealPrice
            // matches its line.
            Assert.Equal(8m, Line.Of(ticket).Price);
            Assert.Equal(3m, Line.Of(popcorn).Price);
            Assert.Equal(3m, popcorn.DealPrice);
            // Adding an item already in the order, or null, returns false and leaves two items.
            Assert.False(manager.AddItem(popcorn));
            Assert.False(manager.AddItem(null));
            Assert.Equal(2, manager.AvailableItems.Count);

            // With no deal types loaded, items are still accepted and no deal applies.
            DealManager unloaded = new DealManager();
            Assert.True(unloaded.AddItem(Line.Ticket("FILM", 10m)));
            Assert.Empty(unloaded.ActiveDeals);
        }
    
        /// <summary>
        /// Two drinks at 4 in a group of exactly two: type 1 sets each to 2.5, type 2 takes 1.5 off
        /// for 2.5, and type 3 takes 25 percent off for 3.
        /// </summary>
        [Theory]
        [InlineData(1, 2.5, 2.5)]
        [InlineData(2, 1.5, 2.5)]
        [InlineData(3, 25, 3)]
        public void ADealPricesItsItemsByDiscountType(int promoType, decimal value, decimal price)
        {
            DealManager manager = new DealData().Deal("TWO").Item("TWO", 1, 11, "DRINK", 2, 2, promoType, value).Load();
            OrderItem first = Line.Concession("DRINK", 4m);
            OrderItem second = Line.Concession("DRINK", 4m);

            manager.AddItem(first);
            // One drink is short of the group's minimum of two.
            Assert.Empty(manager.ActiveDeals);

            manager.AddItem(second);
            Assert.Single(manager.ActiveDeals);
            Assert.Equal(new decimal?[] { price, price }, new[] { Line.Of(first).Price, Line.Of(second).Price });
        }

        [Fact]
        public void AMinimumSpendGroupNeedsTheSpend()
        {
            // Ten percent off FOOD once the spend reaches 10.
            DealManager manager = new DealData().Deal("SPEND").Spend("SPEND", 1, 11, "Y", 10m, "FOOD", 3, 10m).Load();
            OrderItem nachos = Line.Concession("NACHOS", 6m);

            manager.AddItem(nachos);
            Assert.Empty(manager.ActiveDeals);

            // 6 + 5 = 11 reaches 10, and 11 less 10 percent is 9.9.
            manager.AddItem(Line.Concession("HOTDOG", 5m));
            Assert.Single(manager.ActiveDeals);
            Assert.Equal(9.9m, Total(manager));
        }

        [Fact]
        public void AValueMultipleGroupGivesADealItemForEachMultiple()
        {
            // Every 10 spent on FOOD earns one DRINK at a fixed 0.
            DealManager manager = new DealData().Deal("EVERY10")
                .Spend("EVERY10", 1, 11, "E", 10m, "FOOD", 0, 0m)
                .Item("EVERY10", 2, 21, "DRINK", 1, 1, 1, 0m).Load();
            // The drinks are given "DRINKS" as their third argument, so only the nachos and hotdog
            // count toward the FOOD spend.
            OrderItem[] drinks = { Line.Concession("DRINK", 3m, "DRINKS"), Line.Concession("DRINK", 3m, "DRINKS"), Line.Concession("DRINK", 3m, "DRINKS") };

            manager.AddItems(drinks.Concat(new[] { Line.Concession("NACHOS", 12m), Line.Concession("HOTDOG", 13m) }));

            Assert.Single(manager.ActiveDeals);
            // 12 + 13 = 25 holds two multiples of 10, so two drinks drop to 0 and the third keeps
            // its 3.
            Assert.Equal(new decimal[] { 0m, 0m, 3m }, drinks.Select(d => d.DealPrice));
        }

        [Fact]
        public void ADealAppliesOnlyInItsWeekdaysAndHours()
        {
            // The deal is valid from 17:00 to 20:00 (given as shorts), not on Tuesdays, and only
            // up to an end day.
            DealManager manager = new DealData().Deal("EVENING", "PromotionH_intStartTime", (short)1700, "PromotionH_intEndTime", (short)2000,
                    "PromotionH_strTuesday", "N", "PromotionH_dtmEffectiveTo", new DateTime(2026, 12, 31))
                .Item("EVENING", 1, 11, "POP", 1, 1, 1, 3m).Load();
            // Each call clears the order first, so only the one popcorn at the given time is
            // priced.
            Func<DateTime, decimal> price = time =>
            {
                OrderItem item = new OrderItem(new ConcessionData { Id = "POP", SellingPrice = 5m, TimeOfSale = time }, new Line());
                manager.ClearOrder(true);
                manager.AddItem(item);
                return item.DealPrice;
            };

            // In order: inside the hours; at the end hour, which is already outside; on the
            // excluded Tuesday; at the start hour on the last effective day, which still counts;
            // and after the end day.
            Assert.Equal(3m, price(new DateTime(2026, 12, 14, 18, 0, 0)));
            Assert.Equal(5m, price(new DateTime(2026, 12, 14, 20, 0, 0)));
            Assert.Equal(5m, price(new DateTime(2026, 12, 15, 18, 0, 0)));
            Assert.Equal(3m, price(new DateTime(2026, 12, 31, 17, 0, 0)));
            Assert.Equal(5m, price(new DateTime(2027, 1, 4, 18, 0, 0)));
        }

        [Fact]
        public void LimitsCapHowOftenADealApplies()
        {
            // ONCE is capped by its limit per order of 1; ValidateDeal grants TWICE two uses and
            // gives every other type null.
            DealManager manager = new DealData().Deal("ONCE", "PromotionH_intLimitPerOrder", 1).Item("ONCE", 1, 11, "POP", 1, 1, 1, 3m)
                .Deal("TWICE").Item("TWICE", 2, 21, "DRINK", 1, 1, 1, 1m).Load();
            manager.ValidateDeal += (s, e) => e.QuantityAvailable = e.Type.Code == "TWICE" ? 2 : (int?)null;

            manager.AddItems(Enumerable.Range(0, 3).SelectMany(k => new[] { Line.Concession("POP", 5m), Line.Concession("DRINK", 4m) }));

            Assert.Equal(new[] { "ONCE", "TWICE", "TWICE" }, manager.ActiveDeals.Select(d => d.Code).OrderBy(c => c));
            // Three pops and three drinks: one pop at 3 and two at 5, two drinks at 1 and one at
            // 4, 19 in all.
            Assert.Equal(2 * 5m + 3m + 4m + 2 * 1m, Total(manager));
        }

        /// <summary>
        /// CHEAP and DEAR both price the same popcorn at 10: HighestSavings picks 4 (saving 6) and
        /// LowestSavings picks 6 (saving 4).
        /// </summary>
        [Theory]
        [InlineData(CalculationMethod.HighestSavings, 4)]
        [InlineData(CalculationMethod.LowestSavings, 6)]
        public void TheCalculationMethodChoosesBetweenDeals(CalculationMethod method, decimal price)
        {
            DealManager manager = new DealData().Deal("CHEAP").Item("CHEAP", 1, 11, "POP", 1, 1, 1, 4m)
                .Deal("DEAR").Item("DEAR", 2, 21, "POP", 1, 1, 1, 6m)
                .Load(null, new DealManager { CurrencyScale = 2, CalculationMethod = method });
            OrderItem popcorn = Line.Concession("POP", 10m);

            manager.AddItem(popcorn);

            Assert.Equal(price, popcorn.DealPrice);
        }
    
        [Fact]
        public void RemovingItemsRevokesTheirDeals()
        {
            DealManager manager = Combo().Load();
            OrderItem ticket = Line.Ticket("FILM", 10m);
            OrderItem popcorn = Line.Concession("POP", 5m);
            manager.AddItems(new[] { ticket, popcorn });

            // Losing the popcorn breaks COMBO, so the ticket goes back to 10 and stays in the
            // order.
            manager.RemoveItem(popcorn);

            Assert.Empty(manager.ActiveDeals);
            Assert.Null(Line.Of(ticket).Deal);
            Assert.Equal(10m, ticket.DealPrice);
            Assert.Equal(new[] { ticket }, manager.AvailableItems);

            manager.AddItem(popcorn);
            // Removing both items with true empties the order and leaves the popcorn's line with a
            // null price.
            manager.RemoveItems(new[] { ticket, popcorn }, true);
            Assert.Empty(manager.AvailableItems);
            Assert.Null(Line.Of(popcorn).Price);
        }

        [Fact]
        public void ClearingTheOrderRevokesTheDeals()
        {
            DealManager manager = Combo().Load();
            OrderItem ticket = Line.Ticket("FILM", 10m);
            manager.AddItems(new[] { ticket, Line.Concession("POP", 5m) });

            // Clearing with true empties the order and revokes COMBO, so the ticket is back at 10.
            manager.ClearOrder(true);

            Assert.Empty(manager.ActiveDeals);
            Assert.Empty(manager.AvailableItems);
            Assert.Null(Line.Of(ticket).Deal);
            Assert.Equal(10m, ticket.DealPrice);
        }

        [Fact]
        public void ReapplyingKeepsTheDealsThatSaveMore()
        {
            // COMBO saves 2 on the ticket and 2 on the popcorn, while SMALL saves only 0.5 on the
            // popcorn, so COMBO wins.
            DealManager manager = Combo().Deal("SMALL").Item("SMALL", 5, 51, "POP", 1, 1, 1, 4.5m).Load();
            OrderItem ticket = Line.Ticket("FILM", 10m);
            manager.AddItems(new[] { ticket, Line.Concession("POP", 5m) });
            Assert.Equal("COMBO", manager.ActiveDeals.Single().Code);
            // From here on, ValidateDeal rejects COMBO.
            manager.ValidateDeal += (s, e) => e.Valid = e.Type.Code != "COMBO";

            // Reapplying with both flags true keeps the rejected COMBO and its 8, and the ticket's
            // line gets exactly one update.
            manager.ReapplyDeals(true, true);
            Assert.Equal("COMBO", manager.ActiveDeals.Single().Code);
            Assert.Equal(8m, ticket.DealPrice);
            Assert.Single(Line.Of(ticket).Updates);

            // Reapplying with false drops COMBO in favour of SMALL, and the ticket returns to 10.
            manager.ReapplyDeals(false);
            Assert.Equal("SMALL", manager.ActiveDeals.Single().Code);
            Assert.Equal(10m, ticket.DealPrice);
        }
    
        [Fact]
        public void CreatesAVoucherDealForARequiredItem()
        {
            // A deal exclusive to vouchers, pricing one POP at 0.
            DealManager manager = new DealData().Deal("VOUCH", "PromotionH_strExclusiveTo", "V").Item("VOUCH", 1, 11, "POP", 1, 1, 1, 0m).Load();
            OrderItem popcorn = Line.Concession("POP", 5m);
            // A popcorn in the order does not trigger the deal on its own.
            manager.AddItem(Line.Concession("POP", 5m));
            Assert.Empty(manager.ActiveDeals);
            VoucherInfo voucher = new VoucherInfo("123456", false, null);

            // The deal is built around a popcorn that is not in the order; it carries the voucher
            // and prices that popcorn at 0, but it is not made active.
            Deal deal = manager.CreateDeal(manager.DealTypes["VOUCH"], voucher, popcorn, false);

            Assert.Same(voucher, deal.VoucherInfo);
            Assert.Same(popcorn, deal.Items.Single().OrderItem);
            Assert.Equal(0m, deal.Items.Single().Value);
            Assert.Empty(manager.ActiveDeals);

            // A ValidateDeal handler that rejects the type makes CreateDeal return null.
            manager.ValidateDeal += (s, e) => e.Valid = false;
            Assert.Null(manager.CreateDeal(manager.DealTypes["VOUCH"], voucher, popcorn));
        }

        [Fact]
        public void CreatingADealReportsAShortSpend()
        {
            DealManager manager = new DealData().Deal("SPEND").Spend("SPEND", 1, 11, "Y", 10m, "FOOD", 3, 10m).Load();
            manager.AddItem(Line.Concession("NACHOS", 6m));
            DealCreationResult result = new DealCreationResult();

            // Nachos at 6 fall short of the 10 spend, so no deal is made and the result flags the
            // missing spend.
            Assert.Null(manager.CreateDeal(manager.DealTypes["SPEND"], new DealCreationData(), result));
            Assert.True(result.MinimumSpendRequired);
        }

        [Fact]
        public void FulfillingADealSelectsAndAddsTheMissingItems()
        {
            DealManager manager = Combo().Load();
            manager.AddItem(Line.Ticket("FILM", 10m));
            List<string> raised = new List<string>();
            // The handlers log the order they are raised in; RequestGroupSavings also sets
            // MaximumSavings to 2.
            manager.RequestGroupSavings += (s, e) => { raised.Add("savings"); e.MaximumSavings = 2m; };
            manager.SelectNewTicket += (s, e) => raised.Add("ticket");
            // Picks POP at 5 for the group's first component; the combo's popcorn group is
            // expected to come through as mandatory.
            manager.SelectNewConcession += (s, e) =>
            {
                raised.Add(e.Mandatory ? "mandatory concession" : "concession");
                e.SaleItem = "POP";
                e.SaleValue = 5m;
                e.SaleComponent = e.Group.Components[0];
            };
            // Makes one order item for each item the engine asks for, with Parameter as the item
            // id and Value as the price.
            manager.AddNewItems += (s, e) =>
            {
                raised.Add("add");
                e.OrderItems.AddRange(e.Items.Select(i => Line.Concession((string)i.Parameter, i.Value)));
            };

            Deal deal = manager.CreateDeal(manager.DealTypes["COMBO"]);
            Assert.True(manager.FulfillDeal(deal));

            // Savings are asked for first, then the mandatory concession, then the items are
            // added; SelectNewTicket is never raised here.
            Assert.Equal(new[] { "savings", "mandatory concession", "add" }, raised);
            Assert.Equal(new[] { "FILM", "POP" }, manager.AvailableItems.Select(i => i.Description));
            manager.ReapplyDeals();
            // After reapplying, the ticket at 8 and the popcorn at 3 total 11.
            Assert.Equal(11m, Total(manager));
        }

        [Fact]
        public void CancellingAMandatorySelectionFailsTheFulfilment()
        {
            DealManager manager = Combo().Load();
            manager.AddItem(Line.Ticket("FILM", 10m));
            // Cancelling the mandatory concession fails the fulfilment: AddNewItems must not be
            // raised, and the order keeps only its ticket.
            manager.SelectNewConcession += (s, e) => e.Cancel = true;
            manager.AddNewItems += (s, e) => Assert.Fail("nothing to add");

            Assert.False(manager.FulfillDeal(manager.CreateDeal(manager.DealTypes["COMBO"])));
            Assert.Single(manager.AvailableItems);
        }

        [Fact]
        public void ARequiredVoucherDealAppliesUntilRemoved()
        {
            DealManager manager = new DealData().Deal("VOUCH", "PromotionH_strExclusiveTo", "V").Item("VOUCH", 1, 11, "POP", 1, 1, 1, 0m).Load();
            OrderItem popcorn = Line.Concession("POP", 5m);
            manager.AddItem(popcorn);
            VoucherInfo voucher = new VoucherInfo("123456", false, null);

            // The required deal takes effect once deals are reapplied.
            manager.AddRequiredDeal(manager.DealTypes["VOUCH"], voucher);
            manager.ReapplyDeals();
            Deal deal = manager.ActiveDeals.Single();
            Assert.Same(voucher, deal.VoucherInfo);
            Assert.Equal(0m, popcorn.DealPrice);

            // Removal succeeds once and a second call returns false; the next reapply restores the
            // popcorn's 5.
            Assert.True(manager.RemoveRequiredDeal(deal));
            Assert.False(manager.RemoveRequiredDeal(deal));
            manager.ReapplyDeals();
            Assert.Empty(manager.ActiveDeals);
            Assert.Equal(5m, popcorn.DealPrice);
        }

        [Fact]
        public void AManualEntryContextAppliesHandBuiltDeals()
        {
            // A hand-built SPEND deal is applied through a manual entry context.
            DealManager manager = new DealData().Deal("SPEND").Spend("SPEND", 1, 11, "Y", 10m, "FOOD", 3, 10m).Load();
            OrderItem nachos = Line.Concession("NACHOS", 6m);
            OrderItem hotdog = Line.Concession("HOTDOG", 5m);
            ManualEntryContext context = manager.CreateManualEntryContext();

            Deal deal = context.CreateEmptyDeal("SPEND", "Spend", "Spend 10");
            context.AddItemToDeal(deal, nachos, 11);
            context.AddItemToDeal(deal, hotdog, 11);
            // The hotdog is taken back out, so only the nachos stay in the deal.
            context.RemoveItemFromDeal(deal, hotdog);
            // The deal is registered under key 1 before Apply.
            context.Deals.Add(1, deal);
            context.Apply();

            // Apply makes the deal active and immutable and puts its items in the order; the
            // hotdog never joins.
            Assert.Same(deal, manager.ActiveDeals.Single());
            Assert.True(deal.Immutable);
            Assert.Equal(new[] { nachos }, manager.AvailableItems);
            // 6 less 10 percent is 5.4, even though 6 is below the deal's 10 spend.
            Assert.Equal(5.4m, Line.Of(nachos).Price);
        }

        [Fact]
        public void GivesThePriceRangeOfADealTypeOverASelection()
        {
            // COMBO gains a DRINK group of 1 to 3 drinks at a fixed 2 each.
            DealManager manager = Combo().Item("COMBO", 3, 31, "DRINK", 1, 3, 1, 2m)
                .Deal("SPEND").Spend("SPEND", 4, 41, "Y", 10m, "FOOD", 3, 10m).Load();
            ClientData ticket = new TicketData { FilmCode = "FILM", PricingCode = "STD", TicketTypeCode = "ADULT", SellingPrice = 10m };
            ClientData popcorn = new ConcessionData { Id = "POP", ClassCode = "FOOD", SellingPrice = 5m };
            ClientData drink = new ConcessionData { Id = "DRINK", ClassCode = "DRINKS", SellingPrice = 4m };
            decimal minimum, maximum;

            // The cheapest full combo is 8 + 3 + 2 = 13; three drinks make the dearest, 8 + 3 + 6
            // = 17.
            manager.GetPriceRange(manager.DealTypes["COMBO"], new[] { ticket, popcorn, drink }, out minimum, out maximum);
            Assert.Equal(new[] { 13m, 17m }, new[] { minimum, maximum });

            manager.GetPriceRange(manager.DealTypes["COMBO"], new[] { ticket, drink }, out minimum, out maximum);
            // Without a popcorn the combo can't be made, so both bounds come back 0.
            Assert.Equal(new[] { 0m, 0m }, new[] { minimum, maximum });

            // Spend 10 at 4.50 a popcorn takes three of them.
            manager.GetPriceRange(manager.DealTypes["SPEND"], new[] { popcorn }, out minimum, out maximum);
            // The minimum and maximum coincide because the spend fixes how many popcorns are
            // taken.
            Assert.Equal(new[] { 13.5m, 13.5m }, new[] { minimum, maximum });
        }
    
        /// <summary>
        /// A season pass: TicketTypes allows ADULT at a fixed 0, and the caller's pairs shape one
        /// ticket group (group 1, ticket id 100).
        /// </summary>
        static DealData SeasonPass(params object[] group)
        {
            return new DealData().Deal("PASS", "PromotionH_strDealType", "S")
                .TicketType("PASS", DealData.Price(1, 0m, "TType_strCode", "ADULT"))
                .Component("PASS", 1, 0, DealData.Concat(group, "PromotionDG_strType", "T"));
        }

        /// <summary>
        /// Returns the items so a test can check their prices after they are added.
        /// </summary>
        static OrderItem[] RingUp(DealManager manager, params OrderItem[] items)
        {
            manager.AddItems(items);
            return items;
        }

        [Fact]
        public void ASeasonPassCoversTicketsOfDifferentFilms()
        {
            // Exactly two tickets per pass.
            DealManager manager = SeasonPass("PromotionDG_intMinimumRequired", 2, "PromotionDG_intMaximumAvailable", 2).Load();

            OrderItem[] twoFilms = RingUp(manager, Line.Ticket("FILM1", 10m), Line.Ticket("FILM2", 10m));
            Assert.Equal("PASS", manager.ActiveDeals.Single().Code);
            // Two different films fill the pass, and both tickets drop to 0.
            Assert.Equal(new[] { 0m, 0m }, twoFilms.Select(t => t.DealPrice));

            manager.ClearOrder(true);
            // Two tickets for the same film don't qualify.
            RingUp(manager, Line.Ticket("FILM1", 10m), Line.Ticket("FILM1", 10m));
            Assert.Empty(manager.ActiveDeals);

            manager.ClearOrder(true);
            // A CHILD ticket is not among the pass's ticket types, so again no deal applies.
            RingUp(manager, Line.Ticket("FILM1", 10m), Line.Ticket("FILM2", 10m, "CHILD"));
            Assert.Empty(manager.ActiveDeals);
        }

        [Fact]
        public void AMinimumSpendSeasonPassNeedsDifferentFilms()
        {
            // No count limits here, only a spend of 20.
            DealManager manager = SeasonPass("PromotionDG_strRequiresMinimumSpend", "Y", "PromotionDG_curMinimumSpend", 20m).Load();

            // 11 + 11 = 22 over two films meets 20, and both tickets go to 0.
            RingUp(manager, Line.Ticket("FILM1", 11m), Line.Ticket("FILM2", 11m));
            Assert.Single(manager.ActiveDeals);
            Assert.Equal(0m, Total(manager));

            manager.ClearOrder(true);
            // 10 + 12 = 22 also meets 20, but repeating a film blocks the deal.
            RingUp(manager, Line.Ticket("FILM1", 10m), Line.Ticket("FILM1", 12m));
            Assert.Empty(manager.ActiveDeals);
        }

        [Fact]
        public void ATicketUpgradeDealPricesOnlyUpgradedTickets()
        {
            // An upgrade deal taking 3 off a ticket upgraded from pricing group STD to PREM.
            DealManager manager = new DealData().Deal("UPGRADE", "PromotionH_strDealType", "T")
                .TicketType("UPGRADE", DealData.Price(2, 3m, "PGroup_strCode", "STD", "PGroup_strCodeUpgrade", "PREM"))
                .Ticket("UPGRADE", 1, 1, 1, 0, 0m).Load();
            // Upgraded from STD to PREM for the same ticket type, selling at 15.
            OrderItem upgraded = new OrderItem(new TicketData
            {
                FilmCode = "FILM", PricingCode = "PREM", TicketTypeCode = "ADULT", SellingPrice = 15m,
                TicketUpgrade = true, OriginalPricingCode = "STD", OriginalTicketTypeCode = "ADULT"
            }, new Line());

            // A plain STD ticket gets no deal.
            OrderItem plain = RingUp(manager, Line.Ticket("FILM", 10m))[0];
            Assert.Empty(manager.ActiveDeals);

            manager.RemoveItem(plain);
            RingUp(manager, upgraded);
            Assert.Equal("UPGRADE", manager.ActiveDeals.Single().Code);
            // 15 less 3 is 12.
            Assert.Equal(12m, upgraded.DealPrice);
        }

        [Fact]
        public void ALoadedManagerSurvivesSerialisation()
        {
            // BinaryFormatter requires DealManager and everything it holds to be serialisable; the
            // round trip must keep the loaded deal types.
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, Combo().Load());
            stream.Position = 0;

            DealManager manager = (DealManager)formatter.Deserialize(stream);
            OrderItem[] items = RingUp(manager, Line.Ticket("FILM", 10m), Line.Concession("POP", 5m));

            Assert.Equal(2, manager.CurrencyScale);
            Assert.Equal("COMBO", manager.ActiveDeals.Single().Code);
            // The copy still applies COMBO at 8 and 3 and keeps its currency scale of 2.
            Assert.Equal(new[] { 8m, 3m }, items.Select(i => i.DealPrice));
        }

        [Fact]
        public void AnItemGivesTheReportCodeOfItsComponent()
        {
            // The component's report code RPOP should end up on the item it prices.
            DealManager manager = new DealData().Deal("POP").Component("POP", 1, 11, DealData.Price(1, 3m, "Item_strItemId", "POP",
                "PromotionDG_intMinimumRequired", 1, "PromotionDG_intMaximumAvailable", 1, "Promotion_strRptCode", "RPOP")).Load();
            OrderItem popcorn = RingUp(manager, Line.Concession("POP", 5m))[0];

            Assert.Equal("RPOP", popcorn.ReportCode);
        }

        [Fact]
        public void AMinimumSpendDealTakesAsManyItemsAsTheSpendAllows()
        {
            // Sorted dearest first, the longest run of items that just reaches 10 is 2+2+2+1+1+1+1.
            DealManager manager = new DealData().Deal("SPEND", "PromotionH_intLimitPerOrder", 1).Spend("SPEND", 1, 11, "Y", 10m, "FOOD", 3, 10m).Load();
            // Seven of the eleven items join the one allowed deal; the other four keep their full
            // price.
            decimal[] prices = { 10m, 2m, 2m, 2m, 2m, 2m, 1m, 1m, 1m, 1m, 1m };

            OrderItem[] items = RingUp(manager, prices.Select(p => Line.Concession("ITEM", p)).ToArray());

            Assert.Equal(7, items.Count(i => Line.Of(i).Deal != null));
        }

        [Fact]
        public void AMinimumSpendDealFindsItsLargestSet()
        {
            DealManager manager = new DealData().Deal("SPEND").Spend("SPEND", 1, 11, "Y", 10m, "FOOD", 3, 10m).Load();

            // 8 + 5 + 3 = 16 goes into the deal at 14.4, and the 2 stays at full price, giving
            // 16.4.
            RingUp(manager, new[] { 8m, 5m, 3m, 2m }.Select(p => Line.Concession("CANDY", p)).ToArray());

            Assert.Equal(16.4m, Total(manager));
        }
    }
}
