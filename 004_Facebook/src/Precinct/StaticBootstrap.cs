/*
 * Builds a fixed game-world data set in a new Database and returns it as one serialized string.
 * Create first makes the setup, street, intersection, officer and location rows. It then wires
 * streets and intersections to each other and gives each street the locations entered from it.
 * Last it fills the card tables, whose event rows point back at location and intersection rows.
 * Rows are filled through string-keyed indexers, and links are Groups built from Value arrays that
 * hold rows or plain strings. A Group can only name a row that already exists, which fixes the
 * order of the blocks, and serialization runs last so the string carries every row.
 */
using HardCore.Blackboard;

namespace Precinct {
    // Builds the initial-world data imperatively as a brand-new Database
    // and returns it serialized as a document string.
    internal static class StaticBootstrap {
        // Fixed seed; the data built here is fully static.
        private const int STATIC_SEED = 1;

        // Serializes the full initial-world Database as a document string.
        public static string Create() {
            // The same Custodian instance both supplies the empty Database and serializes it at
            // the end, and it is always constructed with the constant seed.
            var custodian = new Custodian(STATIC_SEED);
            // Every table below is reached by name through db[...]. Each New() call gives back a
            // row that the following indexer assignments fill field by field. The card blocks
            // store these rows in Row arrays so that a second pass can fill them.
            var db = custodian.NewDatabase();

            // -------- setup --------
            var s1 = db["setup"].New();
            // There is one row per player count from 2 to 6, and every row sets the same five
            // fields. Only the two-player row sets supportcar to true. The other four set it to
            // false explicitly rather than leaving it out, so every setup row has the field.
            s1["players"] = 2; s1["cards"] = 2; s1["punks"] = 14; s1["date"] = 1; s1["supportcar"] = true;
            var s2 = db["setup"].New();
            s2["players"] = 3; s2["cards"] = 3; s2["punks"] = 16; s2["date"] = 8; s2["supportcar"] = false;
            var s3 = db["setup"].New();
            s3["players"] = 4; s3["cards"] = 2; s3["punks"] = 15; s3["date"] = 12; s3["supportcar"] = false;
            var s4 = db["setup"].New();
            s4["players"] = 5; s4["cards"] = 2; s4["punks"] = 14; s4["date"] = 14; s4["supportcar"] = false;
            var s5 = db["setup"].New();
            s5["players"] = 6; s5["cards"] = 2; s5["punks"] = 13; s5["date"] = 15; s5["supportcar"] = false;

            // -------- streets --------
            var st1 = db["streets"].New();  // colfax1
            // The tags beside these lines only label the variables. The stored names are assigned
            // further down, one per street, and they match these tags.
            var st2 = db["streets"].New();  // colfax2
            var st3 = db["streets"].New();  // colfax3
            var st4 = db["streets"].New();  // colfax4
            var st5 = db["streets"].New();  // vasel1
            var st6 = db["streets"].New();  // vasel2
            var st7 = db["streets"].New();  // luna
            var st8 = db["streets"].New();  // stickel
            var st9 = db["streets"].New();  // calhoun1
            var st10 = db["streets"].New(); // calhoun2
            var st11 = db["streets"].New(); // 1n
            var st12 = db["streets"].New(); // 1s
            var st13 = db["streets"].New(); // 2n
            var st14 = db["streets"].New(); // 2s
            var st15 = db["streets"].New(); // 3n
            var st16 = db["streets"].New(); // 3s
            var st17 = db["streets"].New(); // 4n
            var st18 = db["streets"].New(); // 4s

            // -------- intersections --------
            var ix1 = db["intersection"].New();  // 1st and Colfax
            // These twelve intersection rows start empty. Their names and street groups are set
            // only after every street row exists, because the two kinds of row refer to each
            // other.
            var ix2 = db["intersection"].New();  // 2nd and Colfax
            var ix3 = db["intersection"].New();  // 3rd and Colfax
            var ix4 = db["intersection"].New();  // 4th and Colfax
            var ix5 = db["intersection"].New();  // 1st and Vasel
            var ix6 = db["intersection"].New();  // 2nd and Vasel
            var ix7 = db["intersection"].New();  // 3rd and Vasel
            var ix8 = db["intersection"].New();  // 4th and Luna
            var ix9 = db["intersection"].New();  // 1st and Stickel
            var ix10 = db["intersection"].New(); // 2nd and Calhoun
            var ix11 = db["intersection"].New(); // 3rd and Calhoun
            var ix12 = db["intersection"].New(); // 4th and Calhoun

            // Wire up all 18 streets: name, then intersections
            st1["name"] = "colfax1"; st2["name"] = "colfax2"; st3["name"] = "colfax3"; st4["name"] = "colfax4";
            // The n and s names are the two halves of each numbered cross street. For example, 1n
            // (st11) gets the intersections shared with colfax1 and vasel1, and 1s (st12)
            // continues from vasel1 down to stickel.
            st5["name"] = "vasel1"; st6["name"] = "vasel2";
            st7["name"] = "luna"; st8["name"] = "stickel";
            st9["name"] = "calhoun1"; st10["name"] = "calhoun2";
            st11["name"] = "1n"; st12["name"] = "1s"; st13["name"] = "2n"; st14["name"] = "2s"; st15["name"] = "3n"; st16["name"] = "3s"; st17["name"] = "4n"; st18["name"] = "4s";

            // All street and intersection rows were created before this point because street
            // groups point at intersections and intersection groups point back at streets, so
            // neither side could be wired first. Each street lists the intersections at its ends
            // in the order they appear along it.
            st1["intersections"] = new Group(new Value[] { ix1, ix2 });    // Colfax 1 & 2
            st2["intersections"] = new Group(new Value[] { ix2, ix3 });    // Colfax 2 & 3
            st3["intersections"] = new Group(new Value[] { ix3, ix4 });    // Colfax 3 & 4
            // Three streets list only one intersection: colfax4 here, luna and calhoun2. Every
            // other street lists two, so an intersections group can hold one or two rows.
            st4["intersections"] = new Group(new Value[] { ix4 });         // Colfax 4
            st5["intersections"] = new Group(new Value[] { ix5, ix6 });    // Vasel 1 & 2
            st6["intersections"] = new Group(new Value[] { ix6, ix7 });    // Vasel 2 & 3
            st7["intersections"] = new Group(new Value[] { ix8 });         // Luna 4
            st8["intersections"] = new Group(new Value[] { ix9, ix10 });   // Stickel 1, Calhoun 2
            st9["intersections"] = new Group(new Value[] { ix11, ix12 });  // Calhoun 3 & 4
            st10["intersections"] = new Group(new Value[] { ix12 });       // Calhoun 4
            // Each n half runs from the Colfax or Luna side to the middle row, and its s half
            // continues from there. For example, 2n links ix2 and ix6, and 2s links ix6 and ix10,
            // so ix6 is where the two halves of 2 meet.
            st11["intersections"] = new Group(new Value[] { ix1, ix5 });   // 1N
            st12["intersections"] = new Group(new Value[] { ix5, ix9 });   // 1S
            st13["intersections"] = new Group(new Value[] { ix2, ix6 });   // 2N
            st14["intersections"] = new Group(new Value[] { ix6, ix10 });  // 2S
            st15["intersections"] = new Group(new Value[] { ix3, ix7 });   // 3N
            st16["intersections"] = new Group(new Value[] { ix7, ix11 });  // 3S
            st17["intersections"] = new Group(new Value[] { ix4, ix8 });   // 4N
            st18["intersections"] = new Group(new Value[] { ix8, ix12 });  // 4S

            // Each intersection's streets group is the exact inverse of the street groups above: a
            // street appears here when this intersection appears in that street's list. For
            // example, ix1 lists st1 and st11, and both of those streets list ix1. Editing one
            // side without the other breaks that match. The name string is set on the same line as
            // the group.
            ix1["streets"] = new Group(new Value[] { st1, st11 });  ix1["name"] = "1st and Colfax";
            ix2["streets"] = new Group(new Value[] { st1, st2, st13 }); ix2["name"] = "2nd and Colfax";
            ix3["streets"] = new Group(new Value[] { st2, st3, st15 }); ix3["name"] = "3rd and Colfax";
            ix4["streets"] = new Group(new Value[] { st3, st4, st17 }); ix4["name"] = "4th and Colfax";
            ix5["streets"] = new Group(new Value[] { st5, st11, st12 }); ix5["name"] = "1st and Vasel";
            // ix6 is the busiest intersection, with four streets (vasel1, vasel2, 2n and 2s). ix1,
            // ix9, ix10 and ix11 have two, and the other seven have three.
            ix6["streets"] = new Group(new Value[] { st5, st6, st13, st14 }); ix6["name"] = "2nd and Vasel";
            ix7["streets"] = new Group(new Value[] { st6, st15, st16 }); ix7["name"] = "3rd and Vasel";
            ix8["streets"] = new Group(new Value[] { st7, st17, st18 }); ix8["name"] = "4th and Luna";
            ix9["streets"] = new Group(new Value[] { st8, st12 }); ix9["name"] = "1st and Stickel";
            ix10["streets"] = new Group(new Value[] { st8, st14 }); ix10["name"] = "2nd and Calhoun";
            ix11["streets"] = new Group(new Value[] { st9, st16 }); ix11["name"] = "3rd and Calhoun";
            ix12["streets"] = new Group(new Value[] { st9, st10, st18 }); ix12["name"] = "4th and Calhoun";

            // -------- officers --------
            for (var i = 0; i < 4; ++i) {
                // Each officer row carries only its index, 0 to 3, so the table order and the
                // index agree. No other officer field is set in this method.
                var off = db["officers"].New();
                off["index"] = i;
            }

            // -------- locations --------
            // Each hood's locations, then the landmarks.
            var l1_corner_morgue = db["locations"].New();   // 1 Morgue
            // Each hood location's name begins with its hood number, and the same number is
            // repeated in the hood field; for example, "3 Bar" has hood 3. The corner and ring
            // parts of the variable names only sort the variables, and neither word is stored.
            // Hood 1 has five locations, hood 2 four, hood 3 five, and hoods 4, 5 and 6 four each,
            // for 26 in total.
            l1_corner_morgue["name"] = "1 Morgue"; l1_corner_morgue["hood"] = 1;
            var l1_corner_warehouse = db["locations"].New();  // 1 Warehouse
            l1_corner_warehouse["name"] = "1 Warehouse"; l1_corner_warehouse["hood"] = 1;
            var l1_corner_apartments = db["locations"].New();  // 1 Apartments
            l1_corner_apartments["name"] = "1 Apartments"; l1_corner_apartments["hood"] = 1;

            // Warehouse and Apartments rows exist once in every hood. The event cards below gather
            // these six-of-a-kind sets into shared location groups.
            var l1_ring_hood = db["locations"].New();   // 1 Hood
            l1_ring_hood["name"] = "1 Hood"; l1_ring_hood["hood"] = 1;
            var l1_ring_pawnshop = db["locations"].New();   // 1 Pawnshop
            l1_ring_pawnshop["name"] = "1 Pawnshop"; l1_ring_pawnshop["hood"] = 1;

            var l2_corner_grocery = db["locations"].New();   // 2 Grocery Store
            l2_corner_grocery["name"] = "2 Grocery Store"; l2_corner_grocery["hood"] = 2;
            var l2_corner_warehouse = db["locations"].New(); // 2 Warehouse
            l2_corner_warehouse["name"] = "2 Warehouse"; l2_corner_warehouse["hood"] = 2;
            var l2_corner_apartments = db["locations"].New(); // 2 Apartments
            l2_corner_apartments["name"] = "2 Apartments"; l2_corner_apartments["hood"] = 2;

            // Hood 2 gets a single ring row, so it ends with four locations, one fewer than hood
            // 1.
            var l2_ring_hood = db["locations"].New();    // 2 Hood
            l2_ring_hood["name"] = "2 Hood"; l2_ring_hood["hood"] = 2;

            var l3_corner_bar = db["locations"].New();   // 3 Bar
            l3_corner_bar["name"] = "3 Bar"; l3_corner_bar["hood"] = 3;
            var l3_corner_donut = db["locations"].New(); // 3 Donut
            l3_corner_donut["name"] = "3 Donut"; l3_corner_donut["hood"] = 3;
            var l3_ring_warehouse = db["locations"].New(); // 3 Warehouse
            l3_ring_warehouse["name"] = "3 Warehouse"; l3_ring_warehouse["hood"] = 3;
            var l3_ring_apartments = db["locations"].New(); // 3 Apartments
            l3_ring_apartments["name"] = "3 Apartments"; l3_ring_apartments["hood"] = 3;
            var l3_ring_hood = db["locations"].New();   // 3 Hood
            l3_ring_hood["name"] = "3 Hood"; l3_ring_hood["hood"] = 3;

            // Hood 4 has no corner rows. All four of its locations carry the ring prefix, and the
            // parking lot appears only here.
            var l4_ring_warehouse = db["locations"].New(); // 4 Warehouse
            l4_ring_warehouse["name"] = "4 Warehouse"; l4_ring_warehouse["hood"] = 4;
            var l4_ring_apartments = db["locations"].New(); // 4 Apartments
            l4_ring_apartments["name"] = "4 Apartments"; l4_ring_apartments["hood"] = 4;
            var l4_ring_hood = db["locations"].New();   // 4 Hood
            l4_ring_hood["name"] = "4 Hood"; l4_ring_hood["hood"] = 4;
            var l4_ring_parking = db["locations"].New(); // 4 Parking Lot
            l4_ring_parking["name"] = "4 Parking Lot"; l4_ring_parking["hood"] = 4;

            // Hoods 5 and 6 each have exactly one corner row, the bank and the coffee shop. Event
            // cards further down point at these rows directly.
            var l5_corner_bank = db["locations"].New();  // 5 Bank
            l5_corner_bank["name"] = "5 Bank"; l5_corner_bank["hood"] = 5;
            var l5_ring_warehouse = db["locations"].New(); // 5 Warehouse
            l5_ring_warehouse["name"] = "5 Warehouse"; l5_ring_warehouse["hood"] = 5;
            var l5_ring_apartments = db["locations"].New(); // 5 Apartments
            l5_ring_apartments["name"] = "5 Apartments"; l5_ring_apartments["hood"] = 5;
            var l5_ring_hood = db["locations"].New();   // 5 Hood
            l5_ring_hood["name"] = "5 Hood"; l5_ring_hood["hood"] = 5;

            var l6_corner_coffee = db["locations"].New();   // 6 Coffee
            l6_corner_coffee["name"] = "6 Coffee"; l6_corner_coffee["hood"] = 6;
            var l6_ring_warehouse = db["locations"].New(); // 6 Warehouse
            l6_ring_warehouse["name"] = "6 Warehouse"; l6_ring_warehouse["hood"] = 6;
            var l6_ring_apartments = db["locations"].New(); // 6 Apartments
            l6_ring_apartments["name"] = "6 Apartments"; l6_ring_apartments["hood"] = 6;
            var l6_ring_hood = db["locations"].New();   // 6 Hood
            l6_ring_hood["name"] = "6 Hood"; l6_ring_hood["hood"] = 6;

            // Landmarks without a "hood" member.
            var police = db["locations"].New();   // Police Station
            // These six rows plus the 26 hood rows make 32 locations. Several event cards below
            // point at single landmarks, such as the office tower, the cafe, the hotel and the
            // liquor store. For these rows the hood field is absent rather than zero.
            police["name"] = "Police Station";
            var hospital = db["locations"].New(); // Hospital
            hospital["name"] = "Hospital";
            var cafe = db["locations"].New();     // Central Cafe
            cafe["name"] = "Central Cafe";
            var hotel = db["locations"].New();    // Hotel
            hotel["name"] = "Hotel";
            var liquorStore = db["locations"].New(); // Liquor Store
            liquorStore["name"] = "Liquor Store";
            var officeTower = db["locations"].New(); // Office Tower
            officeTower["name"] = "Office Tower";

            // Locations entered from each street.
            st1["entries"] = new Group(new Value[] { l1_corner_morgue });
            // Each of the 32 locations appears in exactly one street's entries group, and all 18
            // streets get one. The group sizes add up to 32: four streets hold three rows, six
            // hold two and eight hold one. The statements are not in street order, but each one
            // writes only its own street, so their order does not matter.
            st13["entries"] = new Group(new Value[] { l1_corner_warehouse, l2_corner_apartments, l2_ring_hood });
            st11["entries"] = new Group(new Value[] { l1_corner_apartments, l1_ring_hood });
            // One entries group can mix hoods and landmarks. Here vasel2 holds rows from hoods 1
            // and 5, and 3n on the next line holds the hood-2 grocery together with the police
            // station.
            st6["entries"] = new Group(new Value[] { l1_ring_pawnshop, l5_ring_apartments });
            st15["entries"] = new Group(new Value[] { l2_corner_grocery, police });
            st2["entries"] = new Group(new Value[] { l2_corner_warehouse });
            st17["entries"] = new Group(new Value[] { l3_corner_bar, l3_ring_warehouse, cafe });
            st7["entries"] = new Group(new Value[] { l3_corner_donut, l4_ring_warehouse });
            st4["entries"] = new Group(new Value[] { l3_ring_apartments, l3_ring_hood });
            st10["entries"] = new Group(new Value[] { l4_ring_apartments });
            st18["entries"] = new Group(new Value[] { l4_ring_hood, l4_ring_parking, liquorStore });
            st14["entries"] = new Group(new Value[] { l5_corner_bank, l6_corner_coffee });
            st16["entries"] = new Group(new Value[] { l5_ring_warehouse, l5_ring_hood, hotel });
            st12["entries"] = new Group(new Value[] { l6_ring_warehouse });
            st5["entries"] = new Group(new Value[] { l6_ring_apartments });
            st8["entries"] = new Group(new Value[] { l6_ring_hood });
            st3["entries"] = new Group(new Value[] { hospital });
            st9["entries"] = new Group(new Value[] { officeTower });

            // -------- policeCards (45) --------
            var pc = new Row[45];
            // The first pass creates all 45 rows in table order and stamps index 0 to 44. The
            // second pass fills those rows in place using the cursor pci. The array length and the
            // number of fill lines must agree: a 46th fill line would index pc[45] and throw
            // IndexOutOfRangeException, and a missing line would leave the last row with only its
            // index.
            for (var i = 0; i < pc.Length; ++i) { pc[i] = db["policeCards"].New(); pc[i]["index"] = i; }
            // pci starts at 0, and each fill line ends with ++pci, so a card's index equals its
            // position in the list below. For example, allocateResources takes 0 to 2, perspective
            // 3 to 6, airsupport 9 to 14 and surveillance 40 to 44.
            var pci = 0;
            // When icons are counted with their iconcount, the deck holds 17 of each kind. There
            // are 17 emergency and 17 arrest rows at count 1. Clue comes to 2 donut + 6 airsupport
            // × 2 + 1 officerassistance + 2 surveillance = 17.
            pc[pci]["type"] = "allocateResources"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "allocateResources"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "allocateResources"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "perspective"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "perspective"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "perspective"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "perspective"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "donut"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "donut"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 1; ++pci;
            // Airsupport is the only type whose rows use an iconcount of 2. Every other row uses
            // 1, so a row's iconcount cannot be inferred from its icon alone.
            pc[pci]["type"] = "airsupport"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 2; ++pci;
            pc[pci]["type"] = "airsupport"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 2; ++pci;
            pc[pci]["type"] = "airsupport"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 2; ++pci;
            pc[pci]["type"] = "airsupport"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 2; ++pci;
            pc[pci]["type"] = "airsupport"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 2; ++pci;
            pc[pci]["type"] = "airsupport"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 2; ++pci;
            pc[pci]["type"] = "traffic"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "traffic"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "traffic"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "requestassistance"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "requestassistance"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "requestassistance"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "requestassistance"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "requestassistance"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "requestassistance"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "stakeout"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "stakeout"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "stakeout"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "stakeout"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "stakeout"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "fastresponse"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "fastresponse"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "fastresponse"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "fastresponse"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "fastresponse"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "officerassistance"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "officerassistance"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "officerassistance"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "officerassistance"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "officerassistance"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "officerassistance"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "surveillance"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "surveillance"; pc[pci]["icon"] = "emergency"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "surveillance"; pc[pci]["icon"] = "arrest"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "surveillance"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 1; ++pci;
            pc[pci]["type"] = "surveillance"; pc[pci]["icon"] = "clue"; pc[pci]["iconcount"] = 1; ++pci;

            // -------- eventCards (38) --------
            var ev = new Row[38];
            // The same two-pass pattern fills 38 rows. The index ranges are blue 0 to 5, yellow 6
            // to 11, red 12 to 17, traffic 18 to 23 and special 24 to 37. Each color block is six
            // consecutive rows, so the colors form contiguous index ranges.
            for (var i = 0; i < ev.Length; ++i) { ev[i] = db["eventCards"].New(); ev[i]["index"] = i; }
            var ei = 0;
            // The reward field is a Group of plain string tokens, while the location field is a
            // Group of rows. Two-item rewards come with penalty "hospital2" and no
            // alternateReward, and single-item rewards carry an alternateReward. Counterfeiter, at
            // index 3, is the only card with both.
            ev[ei]["title"] = "Burglars"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "b"; ev[ei]["difficulty"] = 5;
            ev[ei]["reward"] = new Group(new Value[] { "donut", "clue" }); ev[ei]["penalty"] = "hospital2";
            // A new Group is built for each card that uses the six warehouses. Cards 0, 1 and 3
            // therefore each get their own Group listing the same six rows in hood order 1 to 6.
            ev[ei]["location"] = new Group(new Value[] { l1_corner_warehouse, l2_corner_warehouse, l3_ring_warehouse, l4_ring_warehouse, l5_ring_warehouse, l6_ring_warehouse });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Smugglers"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "b"; ev[ei]["difficulty"] = 5;
            ev[ei]["reward"] = new Group(new Value[] { "peek", "clue" }); ev[ei]["penalty"] = "hospital2";
            ev[ei]["location"] = new Group(new Value[] { l1_corner_warehouse, l2_corner_warehouse, l3_ring_warehouse, l4_ring_warehouse, l5_ring_warehouse, l6_ring_warehouse });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Aggressive Drunk"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "b"; ev[ei]["difficulty"] = 5;
            ev[ei]["reward"] = new Group(new Value[] { "police", "peek" }); ev[ei]["penalty"] = "hospital2";
            ev[ei]["location"] = new Group(new Value[] { l3_corner_bar });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = false; ++ei;

            // Among the emergency cards, unknownCircumstances is true exactly on the single-reward
            // cards and false on every two-reward card. Counterfeiter is one of the cards with a
            // punks value of 1.
            ev[ei]["title"] = "Counterfeiter"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "b"; ev[ei]["difficulty"] = 3;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "noevent" }); ev[ei]["penalty"] = "hospital2";
            ev[ei]["location"] = new Group(new Value[] { l1_corner_warehouse, l2_corner_warehouse, l3_ring_warehouse, l4_ring_warehouse, l5_ring_warehouse, l6_ring_warehouse });
            ev[ei]["punks"] = 1; ev[ei]["unknownCircumstances"] = true; ++ei;

            // This card sets no penalty at all. Like the other single-reward cards apart from
            // Counterfeiter, it leaves the field absent rather than empty.
            ev[ei]["title"] = "Suicidal Employee"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "b"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "police" }); ev[ei]["alternateReward"] = new Group(new Value[] { "peek" });
            ev[ei]["location"] = new Group(new Value[] { officeTower });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = true; ++ei;

            ev[ei]["title"] = "Violent Customer"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "b"; ev[ei]["difficulty"] = 3;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "clue" });
            ev[ei]["location"] = new Group(new Value[] { cafe });
            ev[ei]["punks"] = 1; ev[ei]["unknownCircumstances"] = true; ++ei;

            // The color changes to "y" at index 6. Difficulty in the emergency blocks runs from 3
            // to 5, and the only exception is the card at index 11, which is 6.
            ev[ei]["title"] = "Thief"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "y"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "noevent" });
            ev[ei]["location"] = new Group(new Value[] { liquorStore });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = true; ++ei;

            ev[ei]["title"] = "Shoplifter"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "y"; ev[ei]["difficulty"] = 3;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "noevent" });
            ev[ei]["location"] = new Group(new Value[] { l2_corner_grocery });
            ev[ei]["punks"] = 1; ev[ei]["unknownCircumstances"] = true; ++ei;

            ev[ei]["title"] = "Pickpocket"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "y"; ev[ei]["difficulty"] = 3;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "police" });
            ev[ei]["location"] = new Group(new Value[] { l3_corner_donut });
            ev[ei]["punks"] = 1; ev[ei]["unknownCircumstances"] = true; ++ei;

            ev[ei]["title"] = "Harrassing Guest"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "y"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "noevent" });
            ev[ei]["location"] = new Group(new Value[] { l6_corner_coffee });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = true; ++ei;

            ev[ei]["title"] = "Kidnappers"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "y"; ev[ei]["difficulty"] = 5;
            ev[ei]["reward"] = new Group(new Value[] { "peek", "clue" }); ev[ei]["penalty"] = "hospital2";
            ev[ei]["location"] = new Group(new Value[] { l1_ring_pawnshop });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = false; ++ei;

            // Bank Robbers, at index 11, has difficulty 6, the highest value among all the
            // emergency and traffic cards.
            ev[ei]["title"] = "Bank Robbers"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "y"; ev[ei]["difficulty"] = 6;
            ev[ei]["reward"] = new Group(new Value[] { "donut", "police" }); ev[ei]["penalty"] = "hospital2";
            ev[ei]["location"] = new Group(new Value[] { l5_corner_bank });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Vandals"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "r"; ev[ei]["difficulty"] = 3;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "clue" });
            ev[ei]["location"] = new Group(new Value[] { hotel });
            ev[ei]["punks"] = 1; ev[ei]["unknownCircumstances"] = true; ++ei;
            ev[ei]["title"] = "Arsonist"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "r"; ev[ei]["difficulty"] = 3;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "peek" });
            // The four red apartment cards here and below also get separate Groups, each holding
            // the six apartment rows in hood order.
            ev[ei]["location"] = new Group(new Value[] { l1_corner_apartments, l2_corner_apartments, l3_ring_apartments, l4_ring_apartments, l5_ring_apartments, l6_ring_apartments });
            ev[ei]["punks"] = 1; ev[ei]["unknownCircumstances"] = true; ++ei;

            ev[ei]["title"] = "Internet Hacker"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "r"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "peek" }); ev[ei]["alternateReward"] = new Group(new Value[] { "clue" });
            ev[ei]["location"] = new Group(new Value[] { l1_corner_apartments, l2_corner_apartments, l3_ring_apartments, l4_ring_apartments, l5_ring_apartments, l6_ring_apartments });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = true; ++ei;

            ev[ei]["title"] = "Escaped Convict"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "r"; ev[ei]["difficulty"] = 5;
            ev[ei]["reward"] = new Group(new Value[] { "peek", "clue" }); ev[ei]["penalty"] = "hospital2";
            ev[ei]["location"] = new Group(new Value[] { l1_corner_apartments, l2_corner_apartments, l3_ring_apartments, l4_ring_apartments, l5_ring_apartments, l6_ring_apartments });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Violent Spouse"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "r"; ev[ei]["difficulty"] = 5;
            ev[ei]["reward"] = new Group(new Value[] { "police", "peek" }); ev[ei]["penalty"] = "hospital2";
            ev[ei]["location"] = new Group(new Value[] { l1_corner_apartments, l2_corner_apartments, l3_ring_apartments, l4_ring_apartments, l5_ring_apartments, l6_ring_apartments });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = false; ++ei;

            // This second Burglars card, at index 17, differs from the one at index 0 in color,
            // difficulty (4 against 5), reward and locations (apartments against warehouses). A
            // title therefore does not identify a card; the index does.
            ev[ei]["title"] = "Burglars"; ev[ei]["type"] = "emergency"; ev[ei]["color"] = "r"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "noevent" });
            ev[ei]["location"] = new Group(new Value[] { l1_corner_apartments, l2_corner_apartments, l3_ring_apartments, l4_ring_apartments, l5_ring_apartments, l6_ring_apartments });
            ev[ei]["punks"] = 0; ev[ei]["unknownCircumstances"] = true; ++ei;

            // Traffic cards set location to an intersection row instead of a location row, so a
            // location group may hold either kind of row. All six have difficulty 4, punks 2,
            // unknownCircumstances false, and an alternateReward with no penalty.
            ev[ei]["title"] = "Traffic Accident - 4th & Luna"; ev[ei]["type"] = "traffic"; ev[ei]["color"] = "g"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "peek" }); ev[ei]["alternateReward"] = new Group(new Value[] { "clue" });
            ev[ei]["location"] = new Group(new Value[] { ix8 });
            ev[ei]["punks"] = 2; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Traffic Accident - 1st & Vasel"; ev[ei]["type"] = "traffic"; ev[ei]["color"] = "g"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "noevent" });
            ev[ei]["location"] = new Group(new Value[] { ix5 });
            ev[ei]["punks"] = 2; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Traffic Accident - 4th & Calhoun"; ev[ei]["type"] = "traffic"; ev[ei]["color"] = "g"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "police" });
            ev[ei]["location"] = new Group(new Value[] { ix12 });
            ev[ei]["punks"] = 2; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Traffic Accident - 1st & Stickel"; ev[ei]["type"] = "traffic"; ev[ei]["color"] = "g"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "police" }); ev[ei]["alternateReward"] = new Group(new Value[] { "peek" });
            ev[ei]["location"] = new Group(new Value[] { ix9 });
            ev[ei]["punks"] = 2; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Traffic Accident - 3rd & Vasel"; ev[ei]["type"] = "traffic"; ev[ei]["color"] = "g"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "clue" });
            ev[ei]["location"] = new Group(new Value[] { ix7 });
            ev[ei]["punks"] = 2; ev[ei]["unknownCircumstances"] = false; ++ei;

            ev[ei]["title"] = "Traffic Accident - 2nd & Vasel"; ev[ei]["type"] = "traffic"; ev[ei]["color"] = "g"; ev[ei]["difficulty"] = 4;
            ev[ei]["reward"] = new Group(new Value[] { "donut" }); ev[ei]["alternateReward"] = new Group(new Value[] { "clue" });
            ev[ei]["location"] = new Group(new Value[] { ix6 });
            ev[ei]["punks"] = 2; ev[ei]["unknownCircumstances"] = false; ++ei;

            // Special cards set only title, type and special. Difficulty, reward, location, punks
            // and color are all absent for indexes 24 to 37.
            ev[ei]["title"] = "Optional Training"; ev[ei]["type"] = "special"; ev[ei]["special"] = "optionalTraining"; ++ei;
            ev[ei]["title"] = "Escort Van"; ev[ei]["type"] = "special"; ev[ei]["special"] = "escortVan"; ++ei;
            ev[ei]["title"] = "Dedicated Officer"; ev[ei]["type"] = "special"; ev[ei]["special"] = "dedicatedOfficer"; ++ei;
            // Problems in the Hood appears three times, at indexes 27, 28 and 29, with the same
            // special key on each. Only the index tells the three copies apart.
            ev[ei]["title"] = "Problems in the Hood"; ev[ei]["type"] = "special"; ev[ei]["special"] = "problemsInTheHood"; ++ei;
            ev[ei]["title"] = "Problems in the Hood"; ev[ei]["type"] = "special"; ev[ei]["special"] = "problemsInTheHood"; ++ei;
            ev[ei]["title"] = "Problems in the Hood"; ev[ei]["type"] = "special"; ev[ei]["special"] = "problemsInTheHood"; ++ei;
            ev[ei]["title"] = "Overburdened"; ev[ei]["type"] = "special"; ev[ei]["special"] = "overburdened"; ++ei;
            ev[ei]["title"] = "Crime Wave"; ev[ei]["type"] = "special"; ev[ei]["special"] = "crimeWave"; ++ei;
            ev[ei]["title"] = "Jail Break"; ev[ei]["type"] = "special"; ev[ei]["special"] = "jailBreak"; ++ei;
            ev[ei]["title"] = "Officer Down"; ev[ei]["type"] = "special"; ev[ei]["special"] = "officerDown"; ++ei;
            ev[ei]["title"] = "Street Riot"; ev[ei]["type"] = "special"; ev[ei]["special"] = "streetRiot"; ++ei;
            ev[ei]["title"] = "Gas Leak"; ev[ei]["type"] = "special"; ev[ei]["special"] = "gasLeak"; ++ei;
            ev[ei]["title"] = "Detainees Run Amok"; ev[ei]["type"] = "special"; ev[ei]["special"] = "detaineesRunAmok"; ++ei;
            // After this line ei has reached 38, equal to ev.Length. One more fill line would
            // index ev[38] and throw.
            ev[ei]["title"] = "Car Theft"; ev[ei]["type"] = "special"; ev[ei]["special"] = "carTheft"; ++ei;

            // -------- upgradeCards (12) --------
            var uc = new Row[12];
            // There are 12 upgrade rows, three of each of four types: speed at 0 to 2,
            // investigation at 3 to 5, arrest at 6 to 8 and emergency at 9 to 11. Each row holds
            // only its index and type.
            for (var i = 0; i < uc.Length; ++i) { uc[i] = db["upgradeCards"].New(); uc[i]["index"] = i; }
            var ui = 0;
            uc[ui]["type"] = "speed"; ++ui;
            uc[ui]["type"] = "speed"; ++ui;
            uc[ui]["type"] = "speed"; ++ui;
            uc[ui]["type"] = "investigation"; ++ui;
            uc[ui]["type"] = "investigation"; ++ui;
            uc[ui]["type"] = "investigation"; ++ui;
            uc[ui]["type"] = "arrest"; ++ui;
            uc[ui]["type"] = "arrest"; ++ui;
            uc[ui]["type"] = "arrest"; ++ui;
            uc[ui]["type"] = "emergency"; ++ui;
            uc[ui]["type"] = "emergency"; ++ui;
            uc[ui]["type"] = "emergency"; ++ui;

            // -------- gangCards (4) --------
            var gc = new Row[4];
            // Each of the four gang rows has a distinct type. Its title is stored next to the
            // type, so a gang row can be found by either field.
            for (var i = 0; i < gc.Length; ++i) { gc[i] = db["gangCards"].New(); gc[i]["index"] = i; }
            var gi = 0;
            gc[gi]["title"] = "Notorious Pack"; gc[gi]["type"] = "noReward"; ++gi;
            gc[gi]["title"] = "East Siders"; gc[gi]["type"] = "extraPunk"; ++gi;
            gc[gi]["title"] = "Urban Angels"; gc[gi]["type"] = "noInvestigate"; ++gi;
            gc[gi]["title"] = "The Unadjusted"; gc[gi]["type"] = "noPoliceCard"; ++gi;

            // -------- circumstanceCards (20) --------
            var cc = new Row[20];
            // These 20 rows form ten identical pairs: indexes 2k and 2k+1 share both title and
            // type. For example, indexes 0 and 1 are both insiderKnowledge.
            for (var i = 0; i < cc.Length; ++i) { cc[i] = db["circumstanceCards"].New(); cc[i]["index"] = i; }
            var ci = 0;
            // Each title starts with a space and is stored that way. The cursor uses a
            // post-increment on the second statement, so with ci = 0 both title and type go to
            // cc[0] and ci becomes 1 only afterwards. Swapping the two statements would put each
            // title on the row after its type.
            cc[ci]["title"] = " with Insider Knowledge!"; cc[ci++]["type"] = "insiderKnowledge";
            cc[ci]["title"] = " with Insider Knowledge!"; cc[ci++]["type"] = "insiderKnowledge";
            cc[ci]["title"] = " with an Angry Dog!"; cc[ci++]["type"] = "angryDog";
            cc[ci]["title"] = " with an Angry Dog!"; cc[ci++]["type"] = "angryDog";
            cc[ci]["title"] = " with some Punks!"; cc[ci++]["type"] = "punks";
            cc[ci]["title"] = " with some Punks!"; cc[ci++]["type"] = "punks";
            cc[ci]["title"] = " with a Knife!"; cc[ci++]["type"] = "knife";
            cc[ci]["title"] = " with a Knife!"; cc[ci++]["type"] = "knife";
            cc[ci]["title"] = " with Stolen Goods!"; cc[ci++]["type"] = "stolenGoods";
            cc[ci]["title"] = " with Stolen Goods!"; cc[ci++]["type"] = "stolenGoods";
            cc[ci]["title"] = " with a Shotgun!"; cc[ci++]["type"] = "shotgun";
            cc[ci]["title"] = " with a Shotgun!"; cc[ci++]["type"] = "shotgun";
            cc[ci]["title"] = " who doesn't respect Uniformed Cops!"; cc[ci++]["type"] = "notRespect";
            cc[ci]["title"] = " who doesn't respect Uniformed Cops!"; cc[ci++]["type"] = "notRespect";
            // The titles of respect and notRespect differ by only a few words. The type string is
            // the field that keeps the two apart.
            cc[ci]["title"] = " who respect Uniformed Cops!"; cc[ci++]["type"] = "respect";
            cc[ci]["title"] = " who respect Uniformed Cops!"; cc[ci++]["type"] = "respect";
            cc[ci]["title"] = " with a Bomb!"; cc[ci++]["type"] = "bomb";
            cc[ci]["title"] = " with a Bomb!"; cc[ci++]["type"] = "bomb";
            cc[ci]["title"] = " with a Hostage!"; cc[ci++]["type"] = "hostage";
            cc[ci]["title"] = " with a Hostage!"; cc[ci++]["type"] = "hostage";

            // -------- characterCards (16) --------
            var chc = new Row[16];
            // There are 16 character rows in eight pairs that share a name but have distinct ids.
            // Investigate, arrest and emergency are each 1 or 2. Every card's three stats sum to
            // 4, except indexes 4 and 5, which sum to 5 (2 + 1 + 2).
            for (var i = 0; i < chc.Length; ++i) { chc[i] = db["characterCards"].New(); chc[i]["index"] = i; }
            var chi = 0;
            chc[chi]["id"] = "Gloria Odell"; chc[chi]["name"] = "Odell"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 2; chc[chi]["skills"] = new Group(new Value[] { "resourceful", "thorough" }); ++chi;
            chc[chi]["id"] = "Frank Odell"; chc[chi]["name"] = "Odell"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 2; chc[chi]["skills"] = new Group(new Value[] { "resourceful", "thorough" }); ++chi;
            chc[chi]["id"] = "Horace Sears"; chc[chi]["name"] = "Sears"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 2; chc[chi]["skills"] = new Group(new Value[] { "coordinator", "cityknowledge" }); ++chi;
            chc[chi]["id"] = "Denise Sears"; chc[chi]["name"] = "Sears"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 2; chc[chi]["skills"] = new Group(new Value[] { "coordinator", "cityknowledge" }); ++chi;
            // Indexes 4 and 5 share name and stats, but each has a different single-entry skills
            // group; they are the only cards with one skill. Indexes 8 and 9 also differ in their
            // second skill. Every other pair is identical apart from id.
            chc[chi]["id"] = "Zuhra Kinney"; chc[chi]["name"] = "Kinney"; chc[chi]["investigate"] = 2; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 2; chc[chi]["skills"] = new Group(new Value[] { "transfer" }); ++chi;
            chc[chi]["id"] = "Joe Kinney"; chc[chi]["name"] = "Kinney"; chc[chi]["investigate"] = 2; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 2; chc[chi]["skills"] = new Group(new Value[] { "committed" }); ++chi;
            chc[chi]["id"] = "Yvonne Pierce"; chc[chi]["name"] = "Pierce"; chc[chi]["investigate"] = 2; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "connected", "organized" }); ++chi;
            chc[chi]["id"] = "Doug Pierce"; chc[chi]["name"] = "Pierce"; chc[chi]["investigate"] = 2; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "connected", "organized" }); ++chi;
            chc[chi]["id"] = "Cindy Hartley"; chc[chi]["name"] = "Hartley"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 2; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "gutfeeling", "rugged" }); ++chi;
            chc[chi]["id"] = "Stan Hartley"; chc[chi]["name"] = "Hartley"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 2; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "gutfeeling", "tough" }); ++chi;
            chc[chi]["id"] = "Pablo Costello"; chc[chi]["name"] = "Costello"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 2; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "intuition", "thorough" }); ++chi;
            chc[chi]["id"] = "Lisa Costello"; chc[chi]["name"] = "Costello"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 2; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "intuition", "thorough" }); ++chi;
            chc[chi]["id"] = "Regina Edwards"; chc[chi]["name"] = "Edwards"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 2; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "insightful", "thorough" }); ++chi;
            chc[chi]["id"] = "Mike Edwards"; chc[chi]["name"] = "Edwards"; chc[chi]["investigate"] = 1; chc[chi]["arrest"] = 2; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "insightful", "thorough" }); ++chi;
            chc[chi]["id"] = "Yin Kirkland"; chc[chi]["name"] = "Kirkland"; chc[chi]["investigate"] = 2; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "intuition", "SWAT" }); ++chi;
            chc[chi]["id"] = "James Kirkland"; chc[chi]["name"] = "Kirkland"; chc[chi]["investigate"] = 2; chc[chi]["arrest"] = 1; chc[chi]["emergency"] = 1; chc[chi]["skills"] = new Group(new Value[] { "intuition", "SWAT" }); ++chi;

            // -------- clueCounts (singleton) --------
            var clueCounts = db["clueCounts"].New();
            // This single row's counts equal the number of rows marked isClue true in the matching
            // clue table: 6 crimescene, 2 witness, 2 morgue and 1 weapon. Changing the true rows
            // of a clue table without updating this row makes the two disagree.
            clueCounts["crimescene"] = 6;
            clueCounts["witness"] = 2;
            clueCounts["morgue"] = 2;
            clueCounts["weapon"] = 1;

            // -------- clue_crimesceneCards (15) --------
            var cr = new Row[15];
            // All four clue tables share one layout of index, title and isClue. The real clues
            // come first, then filler rows titled "Nothing Yet" with isClue false, so here indexes
            // 0 to 5 are clues and 6 to 14 are filler.
            for (var i = 0; i < cr.Length; ++i) { cr[i] = db["clue_crimesceneCards"].New(); cr[i]["index"] = i; }
            var ri = 0;
            cr[ri]["title"] = "Shoeprint"; cr[ri]["isClue"] = true; ++ri;
            cr[ri]["title"] = "Blood Spatter"; cr[ri]["isClue"] = true; ++ri;
            cr[ri]["title"] = "Shell Casing"; cr[ri]["isClue"] = true; ++ri;
            cr[ri]["title"] = "DNA Trace"; cr[ri]["isClue"] = true; ++ri;
            cr[ri]["title"] = "Fibres"; cr[ri]["isClue"] = true; ++ri;
            cr[ri]["title"] = "Fingerprint"; cr[ri]["isClue"] = true; ++ri;
            // The loop count must equal the array length minus the named rows: 15 − 6 = 9. A
            // larger count would throw IndexOutOfRangeException, and a smaller one would leave the
            // trailing rows with only their index.
            for (var j = 0; j < 9; ++j) { cr[ri]["title"] = "Nothing Yet"; cr[ri]["isClue"] = false; ++ri; }

            // -------- clue_morgueCards (10) --------
            var mr = new Row[10];
            // There are two clue rows plus 8 filler rows, for 10. This matches morgue = 2 in
            // clueCounts.
            for (var i = 0; i < mr.Length; ++i) { mr[i] = db["clue_morgueCards"].New(); mr[i]["index"] = i; }
            var mi = 0;
            mr[mi]["title"] = "Manner of Death"; mr[mi]["isClue"] = true; ++mi;
            mr[mi]["title"] = "Time of Death"; mr[mi]["isClue"] = true; ++mi;
            for (var j = 0; j < 8; ++j) { mr[mi]["title"] = "Nothing Yet"; mr[mi]["isClue"] = false; ++mi; }

            // -------- clue_weaponCards (8) --------
            var wr = new Row[8];
            // There is one clue row plus 7 filler rows, for 8. This matches weapon = 1 in
            // clueCounts.
            for (var i = 0; i < wr.Length; ++i) { wr[i] = db["clue_weaponCards"].New(); wr[i]["index"] = i; }
            var wi = 0;
            wr[wi]["title"] = "Murder Weapon"; wr[wi]["isClue"] = true; ++wi;
            for (var j = 0; j < 7; ++j) { wr[wi]["title"] = "Nothing Yet"; wr[wi]["isClue"] = false; ++wi; }

            // -------- clue_witnessCards (10) --------
            var ir = new Row[10];
            // There are two clue rows plus 8 filler rows, for 10. Both clue rows carry the same
            // title, so only their index tells them apart.
            for (var i = 0; i < ir.Length; ++i) { ir[i] = db["clue_witnessCards"].New(); ir[i]["index"] = i; }
            var ki = 0;
            ir[ki]["title"] = "Witness Statement"; ir[ki]["isClue"] = true; ++ki;
            ir[ki]["title"] = "Witness Statement"; ir[ki]["isClue"] = true; ++ki;
            for (var j = 0; j < 8; ++j) { ir[ki]["title"] = "Nothing Yet"; ir[ki]["isClue"] = false; ++ki; }

            // Serialization runs after every block has filled its rows, so the string holds the
            // whole data set. The Database is not kept, and the returned string is the method's
            // only output.
            return custodian.Serialize(db);
        }
    }
}
