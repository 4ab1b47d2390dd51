/*
 * Checks through xUnit each change the mod makes to the example world: Harmony patching across two
 * loaded instances, recipe ingredients, burn values per side, firewood drying, pit kiln fuel,
 * firepit temperature steps, pile fuel counts, and drying speed with and without a roof. Tests
 * that need another side build their own world from Program beside the shared one.
 */
using HarmonyLib;
using RebalancedFuel.Example;
using System;
using System.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.MathTools;
using Vintagestory.GameContent;
using Vintagestory.Server;
using Xunit;

// Harmony's patches are process-wide: tests that patch run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RebalancedFuel.Tests
{
	// Each test loads the mod into the example's world, and disposes it after.
	public class RebalancedFuelTests : IDisposable
	{
		/// <summary>
		/// Field initializers run before the constructor body, so the world is filled before
		/// LoadMod hands it to the mod.
		/// </summary>
		private readonly ServerWorld world = Program.CreateWorld();
		private readonly RebalancedFuelModSystem mod;

		public RebalancedFuelTests()
		{
			mod = Program.LoadMod(world);
		}

		public void Dispose()
		{
			mod.Dispose();
		}

		[Fact]
		public void StartPatchesOnceAndThePatchingInstanceUnpatches()
		{
			// A client instance loaded beside the server one must add no second prefix, and
			// disposing it must leave the server instance's patches in place.
			RebalancedFuelModSystem client = Program.LoadMod(Program.CreateWorld(EnumAppSide.Client));
			Assert.Single(Harmony.GetPatchInfo(AccessTools.Method(typeof(BlockEntityFirepit), "changeTemperature")).Prefixes);
			client.Dispose();
			Assert.True(Harmony.HasAnyPatches("rebalancedfuel"));
			mod.Dispose();
			Assert.False(Harmony.HasAnyPatches("rebalancedfuel"));
		}

		[Fact]
		public void FirewoodIngredientsTakeAgedFirewood()
		{
			var ingredients = world.GridRecipes.SelectMany(recipe => recipe.Ingredients.Values);
			Assert.Equal(new[] { "firewood", "agedfirewood" }, ingredients.First().AllowedVariants);
			// Dictionary insertion order gives A then B of each recipe: firewood became the
			// wildcard, while charcoal, coke and lignite kept their codes.
			Assert.Equal("game:* game:charcoal game:coke game:ore-lignite", string.Join(" ", ingredients.Select(ingredient => ingredient.Code)));
		}

		private static string Fuels(ServerWorld world)
		{
			return string.Join(" ", world.Items.Concat<CollectibleObject>(world.Blocks).Select(fuel => $"{fuel.CombustibleProps.BurnDuration}/{fuel.CombustibleProps.BurnTemperature}"));
		}

		[Fact]
		public void FuelsBurnLongerAndHotterOnTheServerOnly()
		{
			// Items come in list order, then peatbrick and pitkiln: firewood gives 25/700 and aged
			// firewood 45/900, the vanvar firewood matches firewood, and the pit kiln keeps
			// 10/700.
			Assert.Equal("25/700 45/900 40/1300 40/1340 90/1100 120/1200 240/1200 25/700 60/450 10/700", Fuels(world));
			ServerWorld client = Program.CreateWorld(EnumAppSide.Client);
			Program.LoadMod(client);
			Assert.Equal(string.Join(" ", Enumerable.Repeat("10/700", 10)), Fuels(client));
		}

		[Theory]
		[InlineData("game:firewood")]
		[InlineData("vanvar:firewood-oak")]
		public void FirewoodDriesIntoAgedFirewood(string code)
		{
			TransitionableProperties drying = Assert.Single(world.GetItem(code).TransitionableProps);
			Assert.Equal((EnumTransitionType.Dry, 168f, 0f), (drying.Type, drying.TransitionHours.avg, drying.FreshHours.avg));
			// Items[1] is agedfirewood, so the resolved stack must be that very item, which itself
			// gets no drying rule.
			Assert.Same(world.Items[1], drying.TransitionedStack.ResolvedItemstack.Item);
			Assert.Null(world.Items[1].TransitionableProps);
		}

		[Fact]
		public void PitKilnTakesAgedFirewoodBurningFifteenHours()
		{
			var fuel = world.Blocks[1].Attributes.Token["buildMats"]["fuel"];
			Assert.Equal("firewood agedfirewood 15", $"{fuel[0]["code"]} {fuel[1]["code"]} {fuel[1]["burnTimeHours"]}");
		}

		// Heating, cooling at 500° and over, under 500, 200 and 100, a gap under 1°, a step past the target.
		[Theory]
		[InlineData(20, 600, 1, 41.714f)]
		[InlineData(600, 20, 1, 578.286f)]
		[InlineData(400, 20, 1, 392.714f)]
		[InlineData(150, 20, 1, 148.589f)]
		[InlineData(80, 20, 1, 79.843f)]
		[InlineData(20.5f, 20, 1, 20)]
		[InlineData(20, 25, 10, 25)]
		public void FirepitTemperatureSteps(float fromTemp, float toTemp, float dt, float expected)
		{
			// The expected values show the step sizes. Heating from 20 to 600 and cooling from 600
			// to 20 both move 21.714°, but cooling moves 7.286° from 400, 1.411° from 150 and
			// 0.157° from 80. Results are compared to 3 decimals.
			Assert.Equal(expected, new BlockEntityFirepit().changeTemperature(fromTemp, toTemp, dt), 3);
		}

		// The logs lie in slot 0, or in slot 1 beside an empty slot 0; a place without a pile gives 0.
		[Theory]
		[InlineData("game:firewood", 8, 0, 8)]
		[InlineData("game:agedfirewood", 8, 0, 10)]
		[InlineData("game:agedfirewood", 3, 0, 4)]
		[InlineData("game:agedfirewood", 8, 1, 0)]
		public void FirewoodPileQuantity(string code, int count, int slot, int expected)
		{
			// The swap keeps the stack in slot 0 when slot is 0. When slot is 1 it moves the stack
			// there and empties slot 0. Aged firewood counts more: 8 logs give 10 and 3 give 4.
			InventoryGeneric pile = Program.Pile(world, new BlockPos(0, 1, 0), code, count);
			(pile[0].Itemstack, pile[slot].Itemstack) = (null, pile[0].Itemstack);
			Assert.Equal(expected, new BlockFirepit().GetFireWoodQuanity(world, pile.Pos));
			Assert.Equal(0, new BlockFirepit().GetFireWoodQuanity(world, new BlockPos(5, 1, 5)));
		}

		[Theory]
		[InlineData("game:firewood", 0, EnumTransitionType.Dry, 0.25f)]
		[InlineData("game:firewood", 4, EnumTransitionType.Dry, 1f)]
		[InlineData("game:firewood", 0, EnumTransitionType.Perish, 1f)]
		[InlineData("game:charcoal", 0, EnumTransitionType.Dry, 1f)]
		public void FirewoodDriesSlowerUnderOpenSky(string code, int roofY, EnumTransitionType transType, float expected)
		{
			InventoryGeneric pile = Program.Pile(world, new BlockPos(0, 1, 0), code, 8);
			// A block at Y 0 lies below the pile at Y 1, so the pile stays the column's top and is
			// under open sky; a block at Y 4 roofs it.
			world.PlacedBlocks.Add(new BlockPos(0, roofY, 0));
			Assert.Equal(expected, pile.GetTransitionSpeedMul(transType, pile[0].Itemstack));
		}
	}
}
