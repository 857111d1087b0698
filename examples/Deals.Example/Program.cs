/*
 * Runs the deals engine the way a point of sale would: deal tables are read from an XML file into
 * a DataSet and handed to LoadDealTypes through its data reader. A ticket and a popcorn are then
 * added, the order is printed, the popcorn is removed and the order is printed again. Each item is
 * built with an OrderLine as its binding. OrderLine keeps the code ApplyDeal gives it and clears
 * it on RevokeDeal, and Print reads that code back next to the item's prices.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using Calrevel.Deals.Client;
using Calrevel.Deals.Data;

namespace Deals.Example
{
    /// <summary>
    /// Does a point-of-sale's part: loads the deal types, rings up a ticket and a popcorn so the
    /// combo deal applies, then takes the popcorn off the order again.
    /// Usage: Deals.Example.exe [DEALS.xml]
    /// </summary>
    internal class Program
    {
        private static void Main(string[] args)
        {
            // With no argument, the file is looked for next to the executable, not in the working
            // directory.
            string path = args.Length > 0 ? args[0] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "deals.xml");
            DataSet data = new DataSet();
            // The file must supply every result set LoadDealTypes reads; the tests expect a
            // DataException when one is missing.
            data.ReadXml(path);

            DealManager manager = new DealManager { CurrencyScale = 2 };
            // Null means no price book, so discount values come only from the loaded rows.
            manager.LoadDealTypes(data.CreateDataReader(), null);
            foreach (DealType type in manager.DealTypes)
            {
                Console.WriteLine("Deal type {0}: {1}", type.Code, type.Description);
            }

            // The numbers passed to OrderLine set the order used by CompareTo: the ticket's 1
            // sorts before the popcorn's 2.
            OrderItem ticket = new OrderItem(new TicketData
            {
                Description = "Adult ticket", FilmCode = "FILM1", PricingCode = "STD", TicketTypeCode = "ADULT",
                SellingPrice = 12.50m, TimeOfSale = DateTime.Now
            }, new OrderLine(1));
            OrderItem popcorn = new OrderItem(new ConcessionData
            {
                Description = "Popcorn", Id = "POP", ClassCode = "FOOD", SellingPrice = 6.00m, TimeOfSale = DateTime.Now
            }, new OrderLine(2));

            // The ticket alone can't complete a combo, so the first Print comes only after both
            // items are in.
            manager.AddItem(ticket);
            manager.AddItem(popcorn);
            Print(manager);

            // Removing the popcorn revokes any deal it was part of, so the second Print shows the
            // ticket at its selling price with no deal code.
            manager.RemoveItem(popcorn);
            Print(manager);
        }

        /// <summary>
        /// Lists the active deals by code and description, or "none", then each item still in the
        /// order with its prices and its line's deal code.
        /// </summary>
        private static void Print(DealManager manager)
        {
            Console.WriteLine();
            Console.WriteLine("Active deals: {0}", manager.ActiveDeals.Count == 0 ? "none"
                : string.Join(", ", manager.ActiveDeals.Select(d => d.Code + " (" + d.Description + ")")));
            foreach (OrderItem item in manager.AvailableItems)
            {
                // Binding returns the OrderLine each item was built with in Main, so the cast
                // holds for these items.
                OrderLine line = (OrderLine)item.Binding;
                // The description is left-aligned in 14 characters and both prices are
                // right-aligned in 6 with two decimals; a null DealCode or ReportCode prints as
                // nothing.
                Console.WriteLine("  {0,-14} {1,6:0.00}  deal price {2,6:0.00}  {3} {4}", item.Description, item.SellingPrice,
                    item.DealPrice, line.DealCode, item.ReportCode);
            }
        }
    }

    /// <summary>
    /// The point-of-sale's order line as the deals engine sees it.
    /// </summary>
    internal class OrderLine : IClientBinding
    {
        /// <summary>
        /// Used only to order lines in CompareTo.
        /// </summary>
        private int m_Number;

        public OrderLine(int number)
        {
            m_Number = number;
        }

        public string DealCode { get; private set; }

        /// <summary>
        /// No line in this example belongs to a package.
        /// </summary>
        public bool PackageItem
        {
            get { return false; }
        }

        /// <summary>
        /// Every line may take part in deals.
        /// </summary>
        public bool ValidForDeals
        {
            get { return true; }
        }

        /// <summary>
        /// Lines here are never linked to one another.
        /// </summary>
        public bool ParentOrChild(IClientBinding other)
        {
            return false;
        }

        /// <summary>
        /// The example does not show offered deals, so this hook and AddToAvailableDeals keep
        /// nothing.
        /// </summary>
        public void ClearAvailableDeals()
        {
        }

        public void AddToAvailableDeals(DealType dealType)
        {
        }

        /// <summary>
        /// Only the deal's code is kept, for Print to show.
        /// </summary>
        public void ApplyDeal(Deal deal, OrderItem orderItem, decimal price, bool updateValue)
        {
            DealCode = deal.Code;
        }

        /// <summary>
        /// Clearing the code makes Print show a blank deal column once the popcorn is gone.
        /// </summary>
        public void RevokeDeal()
        {
            DealCode = null;
        }

        /// <summary>
        /// Reference equality: two lines with the same number are still different lines.
        /// </summary>
        public bool Equals(IClientBinding other)
        {
            return ReferenceEquals(this, other);
        }

        public int CompareTo(IClientBinding other)
        {
            // Expects the other binding to be an OrderLine; the lower line number sorts first.
            return m_Number.CompareTo(((OrderLine)other).m_Number);
        }
    }
}
