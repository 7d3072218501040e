/*
 * Supplies 151 static accessors, GetString1386 through GetString1536, each returning the value
 * held in the shared Cache at its own number or, when that slot is null, the result of Decode
 * called with that same number and two further integers. The integers chain from one accessor to
 * the next: each second argument equals the previous accessor's second plus third, starting at
 * 37919 and ending at 41986 + 28 = 42014, so the third arguments sum to 42014 - 37919 = 4095. The
 * accessors share only Cache, only read it, and never call one another, so they can be called in
 * any order.
 */
namespace App.Localization
{
	internal partial class StringTable
	{
		/// <summary>
		/// Slot 1386 opens the chain: on a null slot Decode gets 37919 and 27, and 37919 + 27 =
		/// 37946 is exactly the second argument GetString1387 passes.
		/// </summary>
		public static string GetString1386()
		{
			// The ?? operator tests only for null, so any non-null value already held in slot
			// 1386, however short, is returned without Decode running.
			return StringTable.Cache[1386] ?? StringTable.Decode(1386, 37919, 27);
		}

		/// <summary>
		/// No accessor here writes to Cache, so a later call finds slot 1387 filled only if
		/// something else, Decode included, has stored a value there.
		/// </summary>
		public static string GetString1387()
		{
			return StringTable.Cache[1387] ?? StringTable.Decode(1387, 37946, 24);
		}

		/// <summary>
		/// The read and the fallback are not locked: two threads that both see slot 1388 null each
		/// call Decode(1388, 37970, 40) and each get their own call's result.
		/// </summary>
		public static string GetString1388()
		{
			return StringTable.Cache[1388] ?? StringTable.Decode(1388, 37970, 40);
		}

		public static string GetString1389()
		{
			// Worked step: 37970 + 40 from GetString1388 gives this 38010, and 38010 + 5 gives the
			// 38015 that GetString1390 passes.
			return StringTable.Cache[1389] ?? StringTable.Decode(1389, 38010, 5);
		}

		public static string GetString1390()
		{
			return StringTable.Cache[1390] ?? StringTable.Decode(1390, 38015, 11);
		}

		public static string GetString1391()
		{
			return StringTable.Cache[1391] ?? StringTable.Decode(1391, 38026, 6);
		}

		/// <summary>
		/// Slots 1392 and 1393 both pass 11 as the third argument, yet their second arguments
		/// differ, 38032 and 38043, because each is advanced by its predecessor's third.
		/// </summary>
		public static string GetString1392()
		{
			return StringTable.Cache[1392] ?? StringTable.Decode(1392, 38032, 11);
		}

		public static string GetString1393()
		{
			return StringTable.Cache[1393] ?? StringTable.Decode(1393, 38043, 11);
		}

		public static string GetString1394()
		{
			return StringTable.Cache[1394] ?? StringTable.Decode(1394, 38054, 8);
		}

		public static string GetString1395()
		{
			return StringTable.Cache[1395] ?? StringTable.Decode(1395, 38062, 5);
		}

		public static string GetString1396()
		{
			return StringTable.Cache[1396] ?? StringTable.Decode(1396, 38067, 12);
		}

		public static string GetString1397()
		{
			return StringTable.Cache[1397] ?? StringTable.Decode(1397, 38079, 8);
		}

		public static string GetString1398()
		{
			return StringTable.Cache[1398] ?? StringTable.Decode(1398, 38087, 18);
		}

		public static string GetString1399()
		{
			return StringTable.Cache[1399] ?? StringTable.Decode(1399, 38105, 13);
		}

		public static string GetString1400()
		{
			return StringTable.Cache[1400] ?? StringTable.Decode(1400, 38118, 12);
		}

		public static string GetString1401()
		{
			return StringTable.Cache[1401] ?? StringTable.Decode(1401, 38130, 9);
		}

		public static string GetString1402()
		{
			return StringTable.Cache[1402] ?? StringTable.Decode(1402, 38139, 22);
		}

		/// <summary>
		/// At 54, the third argument here is the largest among slots 1386 to 1403, and the second
		/// argument jumps from 38161 to 38215 for GetString1404.
		/// </summary>
		public static string GetString1403()
		{
			return StringTable.Cache[1403] ?? StringTable.Decode(1403, 38161, 54);
		}

		public static string GetString1404()
		{
			return StringTable.Cache[1404] ?? StringTable.Decode(1404, 38215, 24);
		}

		public static string GetString1405()
		{
			return StringTable.Cache[1405] ?? StringTable.Decode(1405, 38239, 20);
		}

		public static string GetString1406()
		{
			return StringTable.Cache[1406] ?? StringTable.Decode(1406, 38259, 11);
		}

		/// <summary>
		/// Slots 1406 and 1407 both pass 11 and slots 1408 and 1409 both pass 9, so the second
		/// arguments run 38259, 38270, 38281, 38290, 38299.
		/// </summary>
		public static string GetString1407()
		{
			return StringTable.Cache[1407] ?? StringTable.Decode(1407, 38270, 11);
		}

		public static string GetString1408()
		{
			return StringTable.Cache[1408] ?? StringTable.Decode(1408, 38281, 9);
		}

		public static string GetString1409()
		{
			return StringTable.Cache[1409] ?? StringTable.Decode(1409, 38290, 9);
		}

		public static string GetString1410()
		{
			return StringTable.Cache[1410] ?? StringTable.Decode(1410, 38299, 12);
		}

		/// <summary>
		/// Keeping the chain intact means that changing any third argument, such as this 19, shifts
		/// every later second argument by the same difference; here 38311 + 19 = 38330 feeds
		/// GetString1412.
		/// </summary>
		public static string GetString1411()
		{
			return StringTable.Cache[1411] ?? StringTable.Decode(1411, 38311, 19);
		}

		public static string GetString1412()
		{
			return StringTable.Cache[1412] ?? StringTable.Decode(1412, 38330, 11);
		}

		public static string GetString1413()
		{
			return StringTable.Cache[1413] ?? StringTable.Decode(1413, 38341, 8);
		}

		public static string GetString1414()
		{
			return StringTable.Cache[1414] ?? StringTable.Decode(1414, 38349, 8);
		}

		public static string GetString1415()
		{
			return StringTable.Cache[1415] ?? StringTable.Decode(1415, 38357, 22);
		}

		/// <summary>
		/// This third argument of 40 matches GetString1388's, but the second arguments still
		/// differ, 37970 against 38379, because the chain only moves forward.
		/// </summary>
		public static string GetString1416()
		{
			return StringTable.Cache[1416] ?? StringTable.Decode(1416, 38379, 40);
		}

		public static string GetString1417()
		{
			return StringTable.Cache[1417] ?? StringTable.Decode(1417, 38419, 17);
		}

		public static string GetString1418()
		{
			return StringTable.Cache[1418] ?? StringTable.Decode(1418, 38436, 20);
		}

		public static string GetString1419()
		{
			return StringTable.Cache[1419] ?? StringTable.Decode(1419, 38456, 5);
		}

		public static string GetString1420()
		{
			return StringTable.Cache[1420] ?? StringTable.Decode(1420, 38461, 25);
		}

		public static string GetString1421()
		{
			return StringTable.Cache[1421] ?? StringTable.Decode(1421, 38486, 19);
		}

		/// <summary>
		/// The chain moves from 38505 by 21 to 38526, and GetString1423 then adds 27 to reach
		/// 38553.
		/// </summary>
		public static string GetString1422()
		{
			return StringTable.Cache[1422] ?? StringTable.Decode(1422, 38505, 21);
		}

		public static string GetString1423()
		{
			return StringTable.Cache[1423] ?? StringTable.Decode(1423, 38526, 27);
		}

		public static string GetString1424()
		{
			return StringTable.Cache[1424] ?? StringTable.Decode(1424, 38553, 24);
		}

		public static string GetString1425()
		{
			return StringTable.Cache[1425] ?? StringTable.Decode(1425, 38577, 34);
		}

		public static string GetString1426()
		{
			return StringTable.Cache[1426] ?? StringTable.Decode(1426, 38611, 35);
		}

		public static string GetString1427()
		{
			return StringTable.Cache[1427] ?? StringTable.Decode(1427, 38646, 26);
		}

		/// <summary>
		/// GetString1428 passes 65, carrying the chain from 38672 to 38737, the first step larger
		/// than 54 among these accessors.
		/// </summary>
		public static string GetString1428()
		{
			return StringTable.Cache[1428] ?? StringTable.Decode(1428, 38672, 65);
		}

		public static string GetString1429()
		{
			return StringTable.Cache[1429] ?? StringTable.Decode(1429, 38737, 11);
		}

		public static string GetString1430()
		{
			return StringTable.Cache[1430] ?? StringTable.Decode(1430, 38748, 13);
		}

		public static string GetString1431()
		{
			return StringTable.Cache[1431] ?? StringTable.Decode(1431, 38761, 6);
		}

		public static string GetString1432()
		{
			return StringTable.Cache[1432] ?? StringTable.Decode(1432, 38767, 12);
		}

		public static string GetString1433()
		{
			return StringTable.Cache[1433] ?? StringTable.Decode(1433, 38779, 12);
		}

		public static string GetString1434()
		{
			return StringTable.Cache[1434] ?? StringTable.Decode(1434, 38791, 12);
		}

		public static string GetString1435()
		{
			return StringTable.Cache[1435] ?? StringTable.Decode(1435, 38803, 14);
		}

		public static string GetString1436()
		{
			return StringTable.Cache[1436] ?? StringTable.Decode(1436, 38817, 13);
		}

		public static string GetString1437()
		{
			return StringTable.Cache[1437] ?? StringTable.Decode(1437, 38830, 47);
		}

		public static string GetString1438()
		{
			return StringTable.Cache[1438] ?? StringTable.Decode(1438, 38877, 24);
		}

		/// <summary>
		/// Slots 1439 to 1444 all pass 17, so their second arguments form an even run, 38901,
		/// 38918, 38935, 38952, 38969, 38986, each 17 above the last.
		/// </summary>
		public static string GetString1439()
		{
			return StringTable.Cache[1439] ?? StringTable.Decode(1439, 38901, 17);
		}

		public static string GetString1440()
		{
			return StringTable.Cache[1440] ?? StringTable.Decode(1440, 38918, 17);
		}

		public static string GetString1441()
		{
			return StringTable.Cache[1441] ?? StringTable.Decode(1441, 38935, 17);
		}

		public static string GetString1442()
		{
			return StringTable.Cache[1442] ?? StringTable.Decode(1442, 38952, 17);
		}

		public static string GetString1443()
		{
			return StringTable.Cache[1443] ?? StringTable.Decode(1443, 38969, 17);
		}

		/// <summary>
		/// The run of 17s ends here: 38986 + 17 = 39003 is the second argument of GetString1445,
		/// which passes 7 instead.
		/// </summary>
		public static string GetString1444()
		{
			return StringTable.Cache[1444] ?? StringTable.Decode(1444, 38986, 17);
		}

		public static string GetString1445()
		{
			return StringTable.Cache[1445] ?? StringTable.Decode(1445, 39003, 7);
		}

		/// <summary>
		/// From here the third arguments are mostly larger: 77 takes the chain from 39010 to 39087.
		/// </summary>
		public static string GetString1446()
		{
			return StringTable.Cache[1446] ?? StringTable.Decode(1446, 39010, 77);
		}

		public static string GetString1447()
		{
			return StringTable.Cache[1447] ?? StringTable.Decode(1447, 39087, 26);
		}

		public static string GetString1448()
		{
			return StringTable.Cache[1448] ?? StringTable.Decode(1448, 39113, 72);
		}

		public static string GetString1449()
		{
			return StringTable.Cache[1449] ?? StringTable.Decode(1449, 39185, 88);
		}

		public static string GetString1450()
		{
			return StringTable.Cache[1450] ?? StringTable.Decode(1450, 39273, 59);
		}

		public static string GetString1451()
		{
			return StringTable.Cache[1451] ?? StringTable.Decode(1451, 39332, 18);
		}

		/// <summary>
		/// GetString1452 passes 117, the first third argument above 100; 39350 + 117 = 39467 feeds
		/// GetString1453.
		/// </summary>
		public static string GetString1452()
		{
			return StringTable.Cache[1452] ?? StringTable.Decode(1452, 39350, 117);
		}

		public static string GetString1453()
		{
			return StringTable.Cache[1453] ?? StringTable.Decode(1453, 39467, 113);
		}

		public static string GetString1454()
		{
			return StringTable.Cache[1454] ?? StringTable.Decode(1454, 39580, 84);
		}

		public static string GetString1455()
		{
			return StringTable.Cache[1455] ?? StringTable.Decode(1455, 39664, 66);
		}

		public static string GetString1456()
		{
			return StringTable.Cache[1456] ?? StringTable.Decode(1456, 39730, 79);
		}

		public static string GetString1457()
		{
			return StringTable.Cache[1457] ?? StringTable.Decode(1457, 39809, 82);
		}

		public static string GetString1458()
		{
			return StringTable.Cache[1458] ?? StringTable.Decode(1458, 39891, 5);
		}

		public static string GetString1459()
		{
			return StringTable.Cache[1459] ?? StringTable.Decode(1459, 39896, 88);
		}

		public static string GetString1460()
		{
			return StringTable.Cache[1460] ?? StringTable.Decode(1460, 39984, 84);
		}

		/// <summary>
		/// Slots 1461, 1462 and 1464 all pass 108, with GetString1463's 68 between them, so the
		/// second arguments go 40068, 40176, 40284, 40352, then 40460.
		/// </summary>
		public static string GetString1461()
		{
			return StringTable.Cache[1461] ?? StringTable.Decode(1461, 40068, 108);
		}

		public static string GetString1462()
		{
			return StringTable.Cache[1462] ?? StringTable.Decode(1462, 40176, 108);
		}

		public static string GetString1463()
		{
			return StringTable.Cache[1463] ?? StringTable.Decode(1463, 40284, 68);
		}

		public static string GetString1464()
		{
			return StringTable.Cache[1464] ?? StringTable.Decode(1464, 40352, 108);
		}

		/// <summary>
		/// 143 is the largest third argument among all 151 accessors; it moves the chain from 40460
		/// to 40603.
		/// </summary>
		public static string GetString1465()
		{
			return StringTable.Cache[1465] ?? StringTable.Decode(1465, 40460, 143);
		}

		public static string GetString1466()
		{
			return StringTable.Cache[1466] ?? StringTable.Decode(1466, 40603, 69);
		}

		public static string GetString1467()
		{
			return StringTable.Cache[1467] ?? StringTable.Decode(1467, 40672, 52);
		}

		public static string GetString1468()
		{
			return StringTable.Cache[1468] ?? StringTable.Decode(1468, 40724, 67);
		}

		public static string GetString1469()
		{
			return StringTable.Cache[1469] ?? StringTable.Decode(1469, 40791, 59);
		}

		public static string GetString1470()
		{
			return StringTable.Cache[1470] ?? StringTable.Decode(1470, 40850, 63);
		}

		public static string GetString1471()
		{
			return StringTable.Cache[1471] ?? StringTable.Decode(1471, 40913, 99);
		}

		public static string GetString1472()
		{
			return StringTable.Cache[1472] ?? StringTable.Decode(1472, 41012, 39);
		}

		public static string GetString1473()
		{
			return StringTable.Cache[1473] ?? StringTable.Decode(1473, 41051, 69);
		}

		/// <summary>
		/// 1 is the smallest third argument among all 151 accessors: 41120 + 1 = 41121, the second
		/// argument of GetString1475.
		/// </summary>
		public static string GetString1474()
		{
			return StringTable.Cache[1474] ?? StringTable.Decode(1474, 41120, 1);
		}

		public static string GetString1475()
		{
			return StringTable.Cache[1475] ?? StringTable.Decode(1475, 41121, 42);
		}

		public static string GetString1476()
		{
			return StringTable.Cache[1476] ?? StringTable.Decode(1476, 41163, 16);
		}

		public static string GetString1477()
		{
			return StringTable.Cache[1477] ?? StringTable.Decode(1477, 41179, 27);
		}

		public static string GetString1478()
		{
			return StringTable.Cache[1478] ?? StringTable.Decode(1478, 41206, 6);
		}

		/// <summary>
		/// GetString1479 repeats GetString1475's 42, stepping 41212 to 41254.
		/// </summary>
		public static string GetString1479()
		{
			return StringTable.Cache[1479] ?? StringTable.Decode(1479, 41212, 42);
		}

		public static string GetString1480()
		{
			return StringTable.Cache[1480] ?? StringTable.Decode(1480, 41254, 9);
		}

		/// <summary>
		/// Slots 1480 and 1481 both pass 9, so 41254 becomes 41263 and then 41272.
		/// </summary>
		public static string GetString1481()
		{
			return StringTable.Cache[1481] ?? StringTable.Decode(1481, 41263, 9);
		}

		public static string GetString1482()
		{
			return StringTable.Cache[1482] ?? StringTable.Decode(1482, 41272, 30);
		}

		public static string GetString1483()
		{
			return StringTable.Cache[1483] ?? StringTable.Decode(1483, 41302, 12);
		}

		public static string GetString1484()
		{
			return StringTable.Cache[1484] ?? StringTable.Decode(1484, 41314, 14);
		}

		public static string GetString1485()
		{
			return StringTable.Cache[1485] ?? StringTable.Decode(1485, 41328, 6);
		}

		public static string GetString1486()
		{
			return StringTable.Cache[1486] ?? StringTable.Decode(1486, 41334, 6);
		}

		public static string GetString1487()
		{
			return StringTable.Cache[1487] ?? StringTable.Decode(1487, 41340, 18);
		}

		public static string GetString1488()
		{
			return StringTable.Cache[1488] ?? StringTable.Decode(1488, 41358, 12);
		}

		public static string GetString1489()
		{
			return StringTable.Cache[1489] ?? StringTable.Decode(1489, 41370, 13);
		}

		public static string GetString1490()
		{
			return StringTable.Cache[1490] ?? StringTable.Decode(1490, 41383, 12);
		}

		public static string GetString1491()
		{
			return StringTable.Cache[1491] ?? StringTable.Decode(1491, 41395, 6);
		}

		public static string GetString1492()
		{
			return StringTable.Cache[1492] ?? StringTable.Decode(1492, 41401, 18);
		}

		public static string GetString1493()
		{
			return StringTable.Cache[1493] ?? StringTable.Decode(1493, 41419, 12);
		}

		/// <summary>
		/// Slots 1494 and 1496 both pass 2, with GetString1495's 9 between them, so the second
		/// arguments go 41431, 41433, 41442, 41444.
		/// </summary>
		public static string GetString1494()
		{
			return StringTable.Cache[1494] ?? StringTable.Decode(1494, 41431, 2);
		}

		public static string GetString1495()
		{
			return StringTable.Cache[1495] ?? StringTable.Decode(1495, 41433, 9);
		}

		public static string GetString1496()
		{
			return StringTable.Cache[1496] ?? StringTable.Decode(1496, 41442, 2);
		}

		public static string GetString1497()
		{
			return StringTable.Cache[1497] ?? StringTable.Decode(1497, 41444, 4);
		}

		public static string GetString1498()
		{
			return StringTable.Cache[1498] ?? StringTable.Decode(1498, 41448, 15);
		}

		/// <summary>
		/// Third argument 3 here; 41463 + 3 = 41466 is what GetString1500 passes.
		/// </summary>
		public static string GetString1499()
		{
			return StringTable.Cache[1499] ?? StringTable.Decode(1499, 41463, 3);
		}

		public static string GetString1500()
		{
			return StringTable.Cache[1500] ?? StringTable.Decode(1500, 41466, 10);
		}

		public static string GetString1501()
		{
			return StringTable.Cache[1501] ?? StringTable.Decode(1501, 41476, 10);
		}

		public static string GetString1502()
		{
			return StringTable.Cache[1502] ?? StringTable.Decode(1502, 41486, 8);
		}

		public static string GetString1503()
		{
			return StringTable.Cache[1503] ?? StringTable.Decode(1503, 41494, 7);
		}

		public static string GetString1504()
		{
			return StringTable.Cache[1504] ?? StringTable.Decode(1504, 41501, 6);
		}

		public static string GetString1505()
		{
			return StringTable.Cache[1505] ?? StringTable.Decode(1505, 41507, 8);
		}

		public static string GetString1506()
		{
			return StringTable.Cache[1506] ?? StringTable.Decode(1506, 41515, 9);
		}

		/// <summary>
		/// Slots 1506 and 1507 both pass 9, taking the chain from 41515 through 41524 to 41533.
		/// </summary>
		public static string GetString1507()
		{
			return StringTable.Cache[1507] ?? StringTable.Decode(1507, 41524, 9);
		}

		public static string GetString1508()
		{
			return StringTable.Cache[1508] ?? StringTable.Decode(1508, 41533, 12);
		}

		public static string GetString1509()
		{
			return StringTable.Cache[1509] ?? StringTable.Decode(1509, 41545, 10);
		}

		public static string GetString1510()
		{
			return StringTable.Cache[1510] ?? StringTable.Decode(1510, 41555, 8);
		}

		public static string GetString1511()
		{
			return StringTable.Cache[1511] ?? StringTable.Decode(1511, 41563, 8);
		}

		public static string GetString1512()
		{
			return StringTable.Cache[1512] ?? StringTable.Decode(1512, 41571, 11);
		}

		public static string GetString1513()
		{
			return StringTable.Cache[1513] ?? StringTable.Decode(1513, 41582, 8);
		}

		/// <summary>
		/// The chain moves by 13 from 41590 to 41603, then GetString1515 and GetString1516 each add
		/// 7 to reach 41617.
		/// </summary>
		public static string GetString1514()
		{
			return StringTable.Cache[1514] ?? StringTable.Decode(1514, 41590, 13);
		}

		public static string GetString1515()
		{
			return StringTable.Cache[1515] ?? StringTable.Decode(1515, 41603, 7);
		}

		public static string GetString1516()
		{
			return StringTable.Cache[1516] ?? StringTable.Decode(1516, 41610, 7);
		}

		public static string GetString1517()
		{
			return StringTable.Cache[1517] ?? StringTable.Decode(1517, 41617, 4);
		}

		public static string GetString1518()
		{
			return StringTable.Cache[1518] ?? StringTable.Decode(1518, 41621, 6);
		}

		/// <summary>
		/// 46 is large beside the short values around it: 41627 + 46 = 41673 for GetString1520.
		/// </summary>
		public static string GetString1519()
		{
			return StringTable.Cache[1519] ?? StringTable.Decode(1519, 41627, 46);
		}

		public static string GetString1520()
		{
			return StringTable.Cache[1520] ?? StringTable.Decode(1520, 41673, 5);
		}

		public static string GetString1521()
		{
			return StringTable.Cache[1521] ?? StringTable.Decode(1521, 41678, 10);
		}

		public static string GetString1522()
		{
			return StringTable.Cache[1522] ?? StringTable.Decode(1522, 41688, 12);
		}

		public static string GetString1523()
		{
			return StringTable.Cache[1523] ?? StringTable.Decode(1523, 41700, 18);
		}

		public static string GetString1524()
		{
			// 36 takes the chain from 41718 to 41754.
			return StringTable.Cache[1524] ?? StringTable.Decode(1524, 41718, 36);
		}

		public static string GetString1525()
		{
			return StringTable.Cache[1525] ?? StringTable.Decode(1525, 41754, 24);
		}

		public static string GetString1526()
		{
			return StringTable.Cache[1526] ?? StringTable.Decode(1526, 41778, 12);
		}

		public static string GetString1527()
		{
			return StringTable.Cache[1527] ?? StringTable.Decode(1527, 41790, 18);
		}

		public static string GetString1528()
		{
			return StringTable.Cache[1528] ?? StringTable.Decode(1528, 41808, 21);
		}

		public static string GetString1529()
		{
			return StringTable.Cache[1529] ?? StringTable.Decode(1529, 41829, 18);
		}

		/// <summary>
		/// The third arguments 18 then 33 at slots 1529 and 1530 recur at 1532 and 1533, with 12
		/// between them, so the chain goes 41829, 41847, 41880, 41892, 41910.
		/// </summary>
		public static string GetString1530()
		{
			return StringTable.Cache[1530] ?? StringTable.Decode(1530, 41847, 33);
		}

		public static string GetString1531()
		{
			return StringTable.Cache[1531] ?? StringTable.Decode(1531, 41880, 12);
		}

		public static string GetString1532()
		{
			return StringTable.Cache[1532] ?? StringTable.Decode(1532, 41892, 18);
		}

		public static string GetString1533()
		{
			return StringTable.Cache[1533] ?? StringTable.Decode(1533, 41910, 33);
		}

		public static string GetString1534()
		{
			return StringTable.Cache[1534] ?? StringTable.Decode(1534, 41943, 21);
		}

		public static string GetString1535()
		{
			return StringTable.Cache[1535] ?? StringTable.Decode(1535, 41964, 22);
		}

		/// <summary>
		/// This accessor closes the chain: 41986 + 28 = 42014, and no accessor here passes 42014 as
		/// a second argument.
		/// </summary>
		public static string GetString1536()
		{
			// Keep the Cache index and Decode's first argument equal when editing; every accessor
			// here uses the same number for both, 1536 in this one.
			return StringTable.Cache[1536] ?? StringTable.Decode(1536, 41986, 28);
		}
	}
}
