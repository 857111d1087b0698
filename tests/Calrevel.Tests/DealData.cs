/*
 * Builds in memory the tables that DealManager.LoadDealTypes reads and passes them to it as one
 * data reader. The constructor adds DealTypes, TicketTypes and Components in that order. Each of
 * the fluent Deal, TicketType and Component methods adds one row to one table and returns the
 * builder, so a test can chain a whole deal set before calling Load. Price, Item, Ticket and Spend
 * only assemble the name/value pairs that Component stores.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calrevel.Common.FBPriceBook;
using Calrevel.Deals.Client;
using Calrevel.Deals.Data;

namespace Calrevel.Tests
{
    /// <summary>
    /// Builds the three result sets that DealManager.LoadDealTypes reads. Rows are given as
    /// name/value pairs; every weekday flag defaults to "Y".
    /// </summary>
    internal class DealData
    {
        /// <summary>
        /// Type letters used by Table: string, int, short (for the start and end time columns),
        /// decimal and DateTime.
        /// </summary>
        const string S = "S", I = "I", H = "H", D = "D", T = "T";

        /// <summary>
        /// The methods below find tables by position, so the order in which the constructor adds
        /// them matters.
        /// </summary>
        public readonly DataSet Set = new DataSet("Deals");

        public DealData()
        {
            // Column names alternate with their type letters.
            Table("DealTypes",
                "PromotionH_strCode", S, "PromotionH_strDescription", S, "PromotionH_strShortDesc", S,
                "PromotionH_dtmEffectiveFrom", T, "PromotionH_dtmEffectiveTo", T,
                "PromotionH_strExcludeItemsInPackages", S, "PromotionH_strExclTicketsInPackages", S,
                "PromotionH_intLimitPerOrder", I, "PromotionH_strLoyaltyRecogCode", S, "PromotionH_strDealType", S,
                "PromotionH_decAreaOccupancyThreshold", D, "PromotionH_intMinsBetweenSessionsFrom", I,
                "PromotionH_intMinsBetweenSessionsTo", I, "Event_strCode", S, "PromotionH_strAlwaysAsBooking", S,
                "PromotionH_intStartTime", H, "PromotionH_intEndTime", H,
                "PromotionH_strSunday", S, "PromotionH_strMonday", S, "PromotionH_strTuesday", S, "PromotionH_strWednesday", S,
                "PromotionH_strThursday", S, "PromotionH_strFriday", S, "PromotionH_strSaturday", S,
                "PromotionH_strExclusiveTo", S, "VC_strVoucherControlId", S, "PromotionH_strValidateOnline", S,
                "PromotionH_strCheckBCodeUnique", S, "PromotionH_strBarcodeUniquePerOrder", S, "PromotionH_intBarcodeLength", I,
                "PromotionH_strBarcodeSerialPosn", S, "PromotionH_strChecksumCode", S, "PayGrp_strCode", S,
                "PromotionH_strDealTrigger", S, "PromotionH_strShowMsgFreeItemsAdded", S, "PromotionH_strAllowDiscountOnDeal", S);
            // DayOfWeek's names run Sunday to Saturday and match the seven weekday columns, so a
            // new deal row is valid on every day unless a pair overrides one flag.
            foreach (string day in Enum.GetNames(typeof(DayOfWeek)))
            {
                Set.Tables[0].Columns["PromotionH_str" + day].DefaultValue = "Y";
            }
            Table("TicketTypes",
                "PromotionH_strCode", S, "Promotion_strPromoType", S, "Promotion_curPrice", D, "Promotion_curPriceOff", D,
                "Promotion_curDiscount", D, "Item_curRetailPrice", D, "Promotion_strRptCode", S,
                "PromotionTT_strDescription", S, "PromotionTT_strDescriptionAltLang", S,
                "PGroup_strCode", S, "TType_strCode", S, "PGroup_strCodeUpgrade", S, "TType_strCodeUpgrade", S);
            Table("Components",
                "PromotionDG_intID", I, "PromotionH_strCode", S, "PromotionDG_intGroupNo", I,
                "PromotionDG_strListComment", S, "PromotionDG_strListCommentAltLang", S,
                "PromotionDG_strRequiresMinimumSpend", S, "PromotionDG_curMinimumSpend", D,
                "PromotionDG_intMinimumRequired", I, "PromotionDG_intMaximumAvailable", I, "PromotionDG_strType", S,
                "PromotionD_intID", I, "Promotion_strPromoType", S, "Promotion_curPrice", D, "Promotion_curPriceOff", D,
                "Promotion_curDiscount", D, "Item_curRetailPrice", D, "DiscountItemId", S, "Promotion_strRptCode", S,
                "Item_strItemId", S, "Class_strCode", S, "PromotionD_strItemDiscCode", S, "PromotionT_intID", I,
                "Film_strCode", S, "Format_strCode", S, "PGroup_strCode", S, "TType_strCode", S,
                "Film_strCodeUpgrade", S, "Format_strCodeUpgrade", S);
        }

        /// <summary>
        /// Reads the arguments in pairs; a type letter not in the map throws KeyNotFoundException.
        /// </summary>
        void Table(string name, params string[] columns)
        {
            DataTable table = Set.Tables.Add(name);
            Dictionary<string, Type> types = new Dictionary<string, Type>
            {
                { S, typeof(string) }, { I, typeof(int) }, { H, typeof(short) }, { D, typeof(decimal) }, { T, typeof(DateTime) }
            };
            for (int k = 0; k < columns.Length; k += 2)
            {
                table.Columns.Add(columns[k], types[columns[k + 1]]);
            }
        }

        /// <summary>
        /// Values alternate column name and value. A name that is not in the table throws, and
        /// columns left out keep their defaults: DBNull, except for the weekday flags.
        /// </summary>
        static DataRow Row(DataTable table, object[] values)
        {
            DataRow row = table.NewRow();
            // A later pair for the same column overwrites an earlier one, which is how callers
            // replace defaults.
            for (int k = 0; k < values.Length; k += 2)
            {
                row[(string)values[k]] = values[k + 1];
            }
            // The row is added before TicketType and Component set their key columns on it.
            table.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// The code and a description of the form "code deal" come first, so a pair in values can
        /// still replace the description.
        /// </summary>
        public DealData Deal(string code, params object[] values)
        {
            Row(Set.Tables[0], Concat(new object[] { "PromotionH_strCode", code, "PromotionH_strDescription", code + " deal" }, values));
            return this;
        }

        public DealData TicketType(string code, params object[] values)
        {
            // The code is set last, so it wins over any PromotionH_strCode passed in values.
            DataRow row = Row(Set.Tables[1], values);
            row["PromotionH_strCode"] = code;
            return this;
        }

        /// <summary>
        /// One component row of the group; componentId 0 makes a ticket component.
        /// </summary>
        public DealData Component(string code, int groupId, int componentId, params object[] values)
        {
            // groupId fills both the group id and the group number, so one number names the group.
            DataRow row = Row(Set.Tables[2], values);
            row["PromotionH_strCode"] = code;
            row["PromotionDG_intID"] = groupId;
            row["PromotionDG_intGroupNo"] = groupId;
            row["PromotionD_intID"] = componentId;
            // A ticket component gets a ticket id of groupId × 100, so group 5 gives 500; any
            // other component gets 0.
            row["PromotionT_intID"] = componentId == 0 ? groupId * 100 : 0;
            return this;
        }

        /// <summary>
        /// The promotion type and its value column: 1 fixed price, 2 amount off, 3 percent off,
        /// 7 amount off an item.
        /// </summary>
        public static object[] Price(int promoType, decimal value, params object[] values)
        {
            // Any type other than 1, 2 or 3, including 7 and 0, stores its value in
            // Item_curRetailPrice.
            string column = promoType == 1 ? "Promotion_curPrice" : promoType == 2 ? "Promotion_curPriceOff"
                : promoType == 3 ? "Promotion_curDiscount" : "Item_curRetailPrice";
            // The type is stored as a string and the caller's extra pairs follow; for example,
            // Price(3, 10m) gives "3" and Promotion_curDiscount 10.
            return Concat(new object[] { "Promotion_strPromoType", promoType.ToString(), column, value }, values);
        }

        /// <summary>
        /// A group of min to max concessions with the item id.
        /// </summary>
        public DealData Item(string code, int groupId, int componentId, string itemId, int min, int max, int promoType, decimal value)
        {
            // The item id and the group's minimum and maximum are passed along as extra pairs.
            return Component(code, groupId, componentId, Price(promoType, value, "Item_strItemId", itemId,
                "PromotionDG_intMinimumRequired", min, "PromotionDG_intMaximumAvailable", max));
        }

        /// <summary>
        /// A group of min to max tickets of any film.
        /// </summary>
        public DealData Ticket(string code, int groupId, int min, int max, int promoType, decimal value)
        {
            // Component id 0 marks the row as a ticket component, and the group's type is set to
            // "T".
            return Component(code, groupId, 0, Price(promoType, value,
                "PromotionDG_strType", "T", "PromotionDG_intMinimumRequired", min, "PromotionDG_intMaximumAvailable", max));
        }

        /// <summary>
        /// A spend group over a concession class: flag Y for a minimum spend, E for a value multiple.
        /// </summary>
        public DealData Spend(string code, int groupId, int componentId, string flag, decimal spend, string classCode, int promoType, decimal value)
        {
            // The spend amount goes into PromotionDG_curMinimumSpend whichever flag is given.
            return Component(code, groupId, componentId, Price(promoType, value, "Class_strCode", classCode,
                "PromotionDG_strRequiresMinimumSpend", flag, "PromotionDG_curMinimumSpend", spend));
        }

        /// <summary>
        /// Returns a new array holding first's items and then second's; neither input is changed.
        /// </summary>
        public static object[] Concat(object[] first, params object[] second)
        {
            object[] all = new object[first.Length + second.Length];
            first.CopyTo(all, 0);
            second.CopyTo(all, first.Length);
            return all;
        }

        /// <summary>
        /// Without a manager, a new one with a currency scale of 2 is used; passing one lets a test
        /// set other options first. Either way the loaded manager is returned.
        /// </summary>
        public DealManager Load(clsPriceBook priceBook = null, DealManager manager = null)
        {
            manager = manager ?? new DealManager { CurrencyScale = 2 };
            // CreateDataReader makes a fresh reader over the tables in collection order on every
            // call, so one DealData can be loaded more than once.
            manager.LoadDealTypes(Set.CreateDataReader(), priceBook);
            return manager;
        }
    }
}
