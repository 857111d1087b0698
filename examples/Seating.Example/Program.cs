/*
 * Drives the sales server seat layout parser the way a sales client does. Positional arguments
 * name the seat plan and an optional area summary, and flags switch parser options. The program
 * prints the plan bounds, each area with its rows and placed seats, and then each area category
 * once. It then adds the first vacant seat of each area to that area's category selection and
 * prints the string the parser builds after those selections.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calrevel.SalesServer.Client.Seating;
using visSeatingData;

namespace Seating.Example {
    /// <summary>
    /// Loads a seat plan as a sales client does, prints it, selects the first vacant seat of each
    /// area and prints the selection string that goes back to the sales server.
    /// Usage: Seating.Example.exe SEATPLAN [AREASUMMARY] [--seat-numbers] [--priorities] [--differential]
    /// </summary>
    internal class Program {
        private static int Main(string[] args) {
            // Any argument not starting with "--" is positional, so flags may come before, between
            // or after the file arguments.
            List<string> texts = args.Where(a => !a.StartsWith("--")).ToList();
            if (texts.Count == 0) {
                // With no seat plan, the usage text goes to standard error and the exit code is 1.
                Console.Error.WriteLine("Usage: Seating.Example.exe SEATPLAN [AREASUMMARY] [--seat-numbers] [--priorities] [--differential]");
                return 1;
            }

            // Each flag is matched exactly; a misspelt flag is neither a file nor a switch, so it
            // has no effect.
            SalesServerSeatLayoutParserSettings settings = new SalesServerSeatLayoutParserSettings(
                texts[0], texts.Count > 1 ? texts[1] : null,
                args.Contains("--seat-numbers"), args.Contains("--priorities"), args.Contains("--differential"));
            SalesServerSeatLayoutParser parser = new SalesServerSeatLayoutParser(settings);
            Theatre theatre = parser.LoadSeatingLayout();

            // Only a theatre read from layout data carries screen and boundary values; any other
            // Theatre skips this line.
            TheatreWithBounds bounds = theatre as TheatreWithBounds;
            if (bounds != null) {
                Console.WriteLine("Screen {0} width {1}; bounds left {2} top {3} right {4}",
                    bounds.ScreenStart, bounds.ScreenWidth, bounds.BoundaryLeft, bounds.BoundaryTop, bounds.BoundaryRight);
            }

            foreach (Area area in theatre.Areas) {
                // AreaCategory is never null here, because adding an area to Areas assigns it the
                // category for its code.
                Console.WriteLine("Area {0} {1} ({2}) category {3}, {4} rows x {5} columns",
                    area.AreaNumber, area.AreaDescription, area.AreaDescriptionAlt, area.AreaCategory.AreaCategoryCode,
                    area.RowCount, area.ColumnCount);
                foreach (Row row in area.Rows) {
                    Console.WriteLine("  Row {0}", row.PhysicalName);
                    // Empty places in a row are null and are skipped.
                    foreach (Seat seat in row.Seats.Where(s => s != null)) {
                        // ColumnIndex is 0-based and is printed 1-based; a seat with no group type
                        // holds '\0' and prints as '-'.
                        Console.WriteLine("    column {0} id {1} {2} priority {3} group {4}",
                            seat.ColumnIndex + 1, seat.Id, seat.Status, seat.Priority, seat.GroupType == '\0' ? '-' : seat.GroupType);
                    }
                }
            }

            // Each category is printed once, however many areas share its code.
            foreach (AreaCategory category in theatre.AreaCategories.Values) {
                Console.WriteLine("Category {0}: SeatsToAllocate {1}", category.AreaCategoryCode, category.SeatsToAllocate);
            }

            foreach (Area area in theatre.Areas) {
                // Rows are flattened in order, so the seat found is the one with the lowest column
                // in the first row that has a vacant seat.
                Seat vacant = area.Rows.SelectMany(r => r.Seats).FirstOrDefault(s => s != null && s.Status == SeatStatus.Vacant);
                if (vacant != null) {
                    // Areas with the same category code share this list, so two such areas both
                    // add their seat to one selection.
                    area.AreaCategory.SelectedSeats.Add(vacant);
                }
            }
            // Called after every area has made its selection, so the string covers all of them.
            Console.WriteLine("Selected seats: {0}", parser.GetSelectedSeatsString());
            return 0;
        }
    }
}
