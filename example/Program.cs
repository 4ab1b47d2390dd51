/*
 * Builds a small server world of fuel items, blocks and grid recipes, loads the mod into it in the
 * game's start-up order, and prints what the mod left behind: recipe ingredients, burn values,
 * firewood drying, pit kiln fuel, firepit temperature steps, pile fuel counts and drying speeds.
 * The tests call CreateWorld, Pile and LoadMod too, so the layout built here fixes the indexes and
 * ids they read. Each value is printed only after LoadMod has run, so it shows the mod's changes
 * over the defaults set here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.Server;

namespace RebalancedFuel.Example
{
	// Does the game's part: builds its world (and one other mod's firewood), loads the mod, runs every job.
	public static class Program
	{
		/// <summary>
		/// Passing EnumAppSide.Client gives the same world marked as client side. Every item and
		/// block starts at 10 s and 700°, so any other burn value read later comes from the mod.
		/// </summary>
		public static ServerWorld CreateWorld(EnumAppSide side = EnumAppSide.Server)
		{
			ServerWorld world = new() { Side = side };
			foreach (string code in new[] { "firewood", "agedfirewood", "charcoal", "coke", "ore-lignite", "ore-bituminouscoal", "ore-anthracite", "vanvar:firewood-oak" })
			{
				// Each code containing firewood becomes an ItemFirewood, including agedfirewood
				// and the vanvar one. Ids count from 1 in list order, so firewood is 1 and
				// agedfirewood is 2, the ids that Pile's stacks look up.
				world.Items.Add(code.Contains("firewood") ? new ItemFirewood() { Code = code } : new Item() { Code = code });
				world.Items[^1].Id = world.Items.Count;
			}
			world.Blocks.Add(new Block() { Code = "peatbrick" });
			world.Blocks.Add(new Block() { Code = "pitkiln", Attributes = new JsonObject(JObject.Parse("{ buildMats: { fuel: [ { type: 'item', code: 'firewood', quantity: 1, eleCode: 'Logs', burnTimeHours: 10 } ] } }")) });
			foreach (CollectibleObject fuel in world.Items.Concat<CollectibleObject>(world.Blocks))
			{
				fuel.CombustibleProps = new CombustibleProperties() { BurnDuration = 10, BurnTemperature = 700 };
			}
			foreach ((string first, string second) in new[] { ("firewood", "charcoal"), ("coke", "ore-lignite") })
			{
				world.GridRecipes.Add(new GridRecipe() { Ingredients = { ["A"] = new() { Code = first }, ["B"] = new() { Code = second } } });
			}
			return world;
		}

		// A pile in ground storage at pos with count logs of code in slot 0; its block tops the column.
		public static InventoryGeneric Pile(ServerWorld world, BlockPos pos, string code, int count)
		{
			// The code must name an item in the world, since GetItem gives null for an unknown one
			// and reading its Id then throws; slot 1 stays empty.
			InventoryGeneric inventory = new() { new() { Itemstack = new ItemStack(world.GetItem(code).Id, EnumItemClass.Item, count, new TreeAttribute(), world) }, new() };
			inventory.Pos = pos;
			inventory.Api = world;
			// Replaces any pile already at pos, so Main's second call swaps the aged firewood for
			// fresh firewood. The placed block at pos counts toward its column's rain map height.
			world.BlockEntities[pos] = new BlockEntityGroundStorage() { Inventory = inventory };
			world.PlacedBlocks.Add(pos);
			return inventory;
		}

		// Loads the mod as the game does on the world's side.
		public static RebalancedFuelModSystem LoadMod(ServerWorld world)
		{
			ModInfo info = JsonConvert.DeserializeObject<ModInfo>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "modinfo.json")));
			RebalancedFuelModSystem mod = new() { Mod = new Mod(info) };
			mod.Start(world);
			mod.AssetsLoaded(world);
			mod.AssetsFinalize(world);
			return mod;
		}

		public static void Main()
		{
			ServerWorld world = CreateWorld();
			RebalancedFuelModSystem mod = LoadMod(world);
			foreach (CraftingRecipeIngredient ingredient in world.GridRecipes.SelectMany(recipe => recipe.Ingredients.Values))
			{
				Console.WriteLine($"recipe ingredient {ingredient.Code} {string.Join(" ", ingredient.AllowedVariants ?? new string[0])}");
			}
			foreach (CollectibleObject fuel in world.Items.Concat<CollectibleObject>(world.Blocks))
			{
				Console.WriteLine($"{fuel.Code} burns {fuel.CombustibleProps.BurnDuration} s at {fuel.CombustibleProps.BurnTemperature}°");
			}
			// Items[0] is firewood, whose first transition the mod sets to drying into aged
			// firewood.
			TransitionableProperties drying = world.Items[0].TransitionableProps[0];
			Console.WriteLine($"firewood: {drying.Type} {drying.TransitionHours.avg} h into {drying.TransitionedStack.Code}, item {drying.TransitionedStack.ResolvedItemstack.Item.Id}");
			Console.WriteLine("pit kiln fuel: " + world.Blocks[1].Attributes.Token["buildMats"]["fuel"].ToString(Formatting.None));
			foreach ((float fromTemp, float toTemp) in new[] { (20f, 600f), (600f, 20f), (150f, 20f), (80f, 20f), (20.5f, 20f) })
			{
				Console.WriteLine($"firepit {fromTemp}° to {toTemp}° in 1 s: {new BlockEntityFirepit().changeTemperature(fromTemp, toTemp, 1)}°");
			}
			BlockPos pos = new(0, 1, 0);
			Pile(world, pos, "game:agedfirewood", 8);
			Console.WriteLine($"fuel in a pile of 8 aged firewood: {new BlockFirepit().GetFireWoodQuanity(world, pos)}");
			InventoryGeneric pile = Pile(world, pos, "game:firewood", 8);
			// Reads slot 0 of pile on each call, so the two prints below see the roof added
			// between them.
			float Speed(EnumTransitionType type) => pile.GetTransitionSpeedMul(type, pile[0].Itemstack);
			Console.WriteLine($"of 8 firewood: {new BlockFirepit().GetFireWoodQuanity(world, pos)}; drying under open sky: {Speed(EnumTransitionType.Dry)}; perishing: {Speed(EnumTransitionType.Perish)}");
			// A block at Y 4 raises the column's rain map height above the pile at Y 1, so the
			// pile now counts as roofed.
			world.PlacedBlocks.Add(new BlockPos(0, 4, 0));
			Console.WriteLine($"drying under a roof: {Speed(EnumTransitionType.Dry)}");
			mod.Dispose();
		}
	}
}
