/*
 * Checks the item model against the game data that Game.Start loads. The tests cover names,
 * descriptions and tooltips, wear and breakage, and the strength-based damage bonus. They also
 * read item sets from XML, merge them and roll their prices, and check the traders' stock, sale
 * percentages and repair and identify offers built from a hero's inventory. Some steps change
 * shared state, such as the difficulty settings or the random seed, and set it back where later
 * tests depend on it.
 */
using System.Linq;
using PRIVIVAN.Model;
using QuestScripting.QuestUnity;
using Xunit;
using Random = UnityEngine.Random;

public class ItemTests
{
	/// <summary>
	/// xUnit makes a new instance for each test, so Game.Start runs before every one of them.
	/// </summary>
	public ItemTests() { Game.Start(); }

	[Fact]
	public void ItemDefinitionsNamesAndTooltips()
	{
		var sword = new Item(1);
		Assert.IsType<WeaponDefinition>(sword.baseitem);
		Assert.IsType<ArmorDefinition>(new Item(5).baseitem);
		Assert.Equal("Schwert", sword.name);
		Assert.Equal("Ein scharfes Schwert.", sword.desc);
		var arrows = new Item(4) { count = 12 };
		Assert.Equal("Pfeile", arrows.GetTooltip()[0]);
		// Twelve arrows give 24 ounces in total, so each arrow weighs 2 ounces in this data.
		Assert.Contains("Gesamt: 24 Unzen", arrows.GetTooltip()[1]);

		var pc = Heroes.New("viking");
		pc.attribs["KK"].val = 17;
		string[] tip = sword.GetTooltip(pc);
		Assert.Equal("Schwert", tip[0]);
		// The strength bonus is added to the base damage: kkmod(17) is 2, so the 5-10 that the
		// weapon rolls becomes 7-12.
		Assert.Contains("Schaden 7-12, AT 0, PA 0, Schwerter", tip[1]);
		Assert.Contains("KK-Bonus 2", tip[1]);
		Assert.Contains("gute Qualität", tip[1]);
		// Section 1 takes the hero so it can add the bonus; section 2 gives the talent line and
		// needs no hero.
		Assert.Equal("Schaden 7-12, AT 0, PA 0", sword.GetSpecialInfo(1, pc));
		Assert.Equal("Talent: Schwerter", sword.GetSpecialInfo(2));
		Assert.Equal("RS 3, AT 0, PA 0", new Item(5).GetSpecialInfo(1));
		Assert.Contains("Gewicht: 10 Unzen", new Item(9).GetTooltip()[1]);
	}

	[Fact]
	public void WearAndBreakage()
	{
		var sword = new Item(1);
		Assert.Equal(2, sword.BF);
		Assert.False(sword.isUnbreakable);
		Assert.True(new Item(0).isUnbreakable);
		Assert.True(new Item(6).isUnbreakable);
		sword.BF = 5;
		Assert.Equal("stark beschädigt", sword.bfcaption);
		int roll = 0;
		for (int s = 0; s < 50; s++)
		{
			Random.seed = s;
			bool broken = sword.checkBF(ref roll);
			// Each seed gives a new roll; the sword breaks exactly when the roll is at most its
			// BF, here 5.
			Assert.Equal(roll <= 5, broken);
		}
		// With weapon destruction off in the shared difficulty, the sword counts as unbreakable;
		// the setting is turned back on so later tests see it as before.
		MCPIF.diff.WeaponDestruction = false;
		Assert.True(sword.isUnbreakable);
		MCPIF.diff.WeaponDestruction = true;

		var w = (WeaponDefinition)sword.baseitem;
		// The bonus starts at 14: 13 gives 0, 14 gives 1 and 17 gives 2.
		Assert.Equal(0, w.kkmod(13));
		Assert.Equal(1, w.kkmod(14));
		Assert.Equal(2, w.kkmod(17));
		Assert.InRange(w.damage.roll(), 5, 10);
	}

	[Fact]
	public void ItemSetsReadMergeRollAndTotal()
	{
		var doc = new System.Xml.XmlDocument();
		// The third element has no id and does not become an entry. The inner text is the price,
		// so the arrows at price 1 and count 10 total 10, and those ten arrows weigh 20 of the
		// expected 100 ounces.
		doc.LoadXml("<set><item id=\"1\">80</item><item id=\"4\" count=\"10\" chance=\"50\">1</item><item>5</item></set>");
		var set = new ItemSet();
		set.read(doc.DocumentElement);
		Assert.Equal(2, set.entry.Count);
		Assert.Equal(80 + 20, set.TotalWeight);
		Assert.Equal(10, set.entry[1].TotalPrice);

		// Adding an item that is already in the set raises that entry's count instead of adding a
		// second entry.
		set.AddItem(new Item(1));
		Assert.Equal(2, set.entry.Count);
		Assert.Equal(2, set.entry[0].item.count);

		var other = new ItemSet();
		other.read(doc.DocumentElement);
		other.entry[0].price = 99;
		var more = new ItemSet();
		more.AddItem(new Item(6), 3);
		// Merging takes the other set's price for an item both hold (99) and adds the items it
		// lacks with their count.
		set.Merge(other);
		set.Merge(more);
		Assert.Equal(99, set.GetItem(new Item(1)).price);
		Assert.Equal(3, set.GetItem(new Item(6)).ItemCount);

		var a = new ItemSet(); a.read(doc.DocumentElement);
		var b = new ItemSet(); b.read(doc.DocumentElement);
		int before = Random.Range(0, 1000000);
		// Seed 7 makes both rolls identical, and a price of 80 scaled by 0.5 to 1.5 lands between
		// 40 and 120.
		a.rollChanceAndPrice(0.5f, 1.5f, 7);
		b.rollChanceAndPrice(0.5f, 1.5f, 7);
		Assert.Equal(a.entry.Select(e => e.price), b.entry.Select(e => e.price));
		Assert.InRange(a.entry[0].price, 40, 120);

		var torches = new ItemSet();
		torches.AddItem(new Item(13));
		// The copy keeps the expiry timestamp of the item it was made from.
		var copy = new ItemSet(torches);
		Assert.NotNull(torches.entry[0].item.expires);
		Assert.Equal(torches.entry[0].item.expires.timestamplong, copy.entry[0].item.expires?.timestamplong);
	}

	[Fact]
	public void TraderStockAndSalePrices()
	{
		var weapons = TraderData.getMarket(TriggerType.marktplatz_waffen);
		Assert.Equal("waffen", weapons.type);
		Assert.Equal("Waffenstand", weapons.name);
		// getMarket hands out its own items list, so a stall's stock can change without touching
		// the shared market entry.
		Assert.NotSame(TraderData.market["waffen"].items, weapons.items);
		Assert.Equal("Kräuterfrau Alvira", TraderData.townTraderData["Thorwal"].TraderData[2].name);

		Assert.Equal(0.5f, weapons.GetSalePricePercent(new Item(1)));
		Assert.Equal(0.4f, weapons.GetSalePricePercent(new Item(5)));
		// Item 7 gets a random percentage between 0.2 and 0.6, and the next call returns the same
		// value.
		float foreign = weapons.GetSalePricePercent(new Item(7));
		Assert.InRange(foreign, 0.2f, 0.6f);
		Assert.Equal(foreign, weapons.GetSalePricePercent(new Item(7)));

		var pc = Heroes.New("viking");
		pc.addToInventory(new Item(11));
		var sale = pc.getInventoryForSale(weapons, 1);
		// Item 11 is left out of the sale offer, and item 6 sells for 1.
		Assert.DoesNotContain(sale.entry, e => e.item.itemid == 11);
		Assert.Equal(1, sale.entry.Single(e => e.item.itemid == 6).price);

		pc.inventory["weapon"].BF = 4;
		var repair = pc.getInventoryForRepair(0, 0.1f, 1);
		Assert.Equal(16, repair.entry.Single().price);

		pc.addToInventory(new Item(9) { isMagical = true });
		// Only the magical item is listed, and it comes back marked as recognized.
		var ids = pc.getInventoryIdentified(true, 1);
		Assert.Single(ids.entry);
		Assert.True(ids.entry[0].item.recognized);
	}
}
