/*
 * Rebalances fuels in Vintage Story by changing game data and patching firepit and inventory code
 * with Harmony. Start applies every Harmony patch in the assembly once. AssetsLoaded lets firewood
 * grid recipes accept aged firewood too. On the server, AssetsFinalize sets burn stats for several
 * fuels, makes firewood dry into aged firewood after 168 hours, and adds aged firewood as pit kiln
 * fuel. The prefixes replace the firepit's temperature step, its fuel count (aged firewood counts
 * 25% more) and firewood drying speed (slower under open sky).
 */
using HarmonyLib;
using Vintagestory.API.Client;
using Vintagestory.API.Common;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Newtonsoft.Json.Linq;
using System;
using Vintagestory.API.MathTools;
using Vintagestory.API.Common.Entities;
using System.Collections.Generic;
using Vintagestory.API.Datastructures;
using System.Linq;

namespace RebalancedFuel
{
	public class RebalancedFuelModSystem : ModSystem
	{
		/// <summary>
		/// Set only when this instance applied the patches, so Dispose unpatches only from the
		/// instance that patched.
		/// </summary>
		private Harmony _harmony;

		/// <summary>
		/// Mod systems run in ascending ExecuteOrder, so this one runs after systems with smaller
		/// values.
		/// </summary>
		public override double ExecuteOrder()
		{
			return 1.0;
		}

		public override void Start(ICoreAPI api)
		{
			// Stops the patches being applied twice when Start runs again in the same process,
			// such as once for client and once for server.
			if (!Harmony.HasAnyPatches(Mod.Info.ModID))
			{
				_harmony = new Harmony(Mod.Info.ModID);
				_harmony.PatchAll();
			}
		}

		public override void AssetsLoaded(ICoreAPI api)
		{
			Console.WriteLine("BINGUS" + api.World.GridRecipes.Count);
			List<GridRecipe> customGridRecipes = new();

			// Null ingredient entries count as no match through the null-conditional and `??
			// false`.
			foreach (GridRecipe gridRecipe in api.World.GridRecipes.Where(gr => gr.Ingredients.Values.Any(ingredient => ingredient?.Code.BeginsWith("game", "firewood") ?? false)))
			{
				foreach (CraftingRecipeIngredient ingredient in gridRecipe.Ingredients.Values)
				{
					if (ingredient?.Code.BeginsWith("game", "firewood") == true)
					{
						// The wildcard code, limited by AllowedVariants, makes the slot accept
						// either firewood or aged firewood under the name "firewood".
						ingredient.Code = new AssetLocation("game:*");
						ingredient.Name = "firewood";
						ingredient.AllowedVariants = new[] { "firewood", "agedfirewood" };
						ingredient.Resolve(api.World, "");
					}
				}
				// Re-resolves the whole recipe so its resolved stacks follow the rewritten
				// ingredient codes.
				gridRecipe.ResolveIngredients(api.World);
			}

			if (api is ICoreServerAPI sapi)
			{
				foreach (GridRecipe gridRecipe in customGridRecipes)
				{
					sapi.RegisterCraftingRecipe(gridRecipe);
				}
			}
		}

		public override void Dispose()
		{
			_harmony?.UnpatchAll(Mod.Info.ModID);
		}

		public override void AssetsFinalize(ICoreAPI api)
		{
			// Stat changes and the pit kiln edit are made on the server only.
			if (api.Side != EnumAppSide.Server)
			{
				return;
			}

			// Aged firewood is fetched first because its Id is needed for the drying result stack
			// below.
			Item agedfirewood = api.World.GetItem(new AssetLocation("game:agedfirewood"));
			agedfirewood.CombustibleProps.BurnDuration = 45.0f;
			agedfirewood.CombustibleProps.BurnTemperature = 900;

			foreach (Item item in api.World.Items)
			{
				if (item is ItemFirewood)
				{
					if (item.Code.BeginsWith("game", "firewood") ||
					item.Code.BeginsWith("vanvar", "firewood"))
					{
						item.CombustibleProps.BurnDuration = 25.0f;
						// Replaces any existing transitions with a single drying step: no fresh
						// period, a fixed 168 hours (zero variance), then one aged firewood.
						item.TransitionableProps = new TransitionableProperties[]
						{
							new TransitionableProperties()
							{
								Type = EnumTransitionType.Dry,
								FreshHours = NatFloat.createUniform(0, 0),
								TransitionHours = NatFloat.createUniform(168, 0),
								TransitionedStack = new JsonItemStack()
								{
									Code = new AssetLocation("game:agedfirewood"),
									Type = EnumItemClass.Item,
									ResolvedItemstack = new ItemStack(agedfirewood.Id, EnumItemClass.Item, 1, new TreeAttribute(), api.World)
								}
							}
						};
					}
				}
			}

			CollectibleObject peatbrick = api.World.GetBlock(new AssetLocation("game:peatbrick"));
			peatbrick.CombustibleProps.BurnDuration = 60.0f;
			peatbrick.CombustibleProps.BurnTemperature = 450;

			CollectibleObject charcoal = api.World.GetItem(new AssetLocation("game:charcoal"));
			charcoal.CombustibleProps.BurnDuration = 40.0f;
			charcoal.CombustibleProps.BurnTemperature = 1300;

			CollectibleObject coke = api.World.GetItem(new AssetLocation("game:coke"));
			coke.CombustibleProps.BurnDuration = 40.0f;
			coke.CombustibleProps.BurnTemperature = 1340;

			CollectibleObject ore_lignite = api.World.GetItem(new AssetLocation("game:ore-lignite"));
			ore_lignite.CombustibleProps.BurnDuration = 90.0f;
			ore_lignite.CombustibleProps.BurnTemperature = 1100;

			CollectibleObject ore_bituminouscoal = api.World.GetItem(new AssetLocation("game:ore-bituminouscoal"));
			ore_bituminouscoal.CombustibleProps.BurnDuration = 120.0f;
			ore_bituminouscoal.CombustibleProps.BurnTemperature = 1200;

			CollectibleObject ore_anthracite = api.World.GetItem(new AssetLocation("game:ore-anthracite"));
			ore_anthracite.CombustibleProps.BurnDuration = 240.0f;
			ore_anthracite.CombustibleProps.BurnTemperature = 1200;

			Block pitkiln = api.World.GetBlock(new AssetLocation("game:pitkiln"));
			// Appends an aged firewood entry to the kiln's "buildMats.fuel" JSON array, then wraps
			// the edited token back into the block's attributes.
			JObject jObject = pitkiln.Attributes.Token as JObject;
			((JArray)jObject["buildMats"]["fuel"]).Add(new JObject
			{
				["type"] = "item",
				["code"] = "agedfirewood",
				["quantity"] = 1,
				["eleCode"] = "Logs",
				["burnTimeHours"] = 15
			});
			pitkiln.Attributes = new JsonObject(jObject);

			api.RegisterBlockClass("BlockPitkiln", pitkiln.GetType());
		}
	}

	// Replaces the firepit's temperature change formula
	[HarmonyPatch(typeof(BlockEntityFirepit), "changeTemperature")]
	public static class BlockEntityFirepitChangeTemperaturePatch
	{
		[HarmonyPrefix]
		static bool Prefix(ref float __result, float fromTemp, float toTemp, float dt)
		{
			float temp = Math.Abs(fromTemp - toTemp);

			// The step grows with the gap. For example, 20→300 with dt 0.1 gives temp 280 and dt
			// 0.1 + 0.1·10 = 1.1.
			dt += dt * (temp / 28.0f);

			if (fromTemp > toTemp)
			{
				float coolingScale = 1.0f;

				// The ifs overlap, so the lowest matching band wins. For example, fromTemp 150
				// gives 0.25, and cooling 300→20 with dt 0.1 becomes −0.55.
				if (fromTemp < 500)
				{
					coolingScale = 0.5f;
				}
				if (fromTemp < 200)
				{
					coolingScale = 0.25f;
				}
				if (fromTemp < 100)
				{
					coolingScale = 0.05f;
				}

				dt *= coolingScale;

				dt = -dt;
			}

			// Within 1 degree, or when the step would overshoot, the result snaps to toTemp.
			if (Math.Abs(fromTemp - toTemp) < 1)
			{
				__result = toTemp;
				return false;
			}

			if (temp < Math.Abs(dt))
			{
				__result = toTemp;
				return false;
			}

			__result = fromTemp + dt;

			// Returning false skips the original method entirely.
			return false;

		}
	}


	[HarmonyPatch(typeof(BlockFirepit), "GetFireWoodQuanity")]
	public static class BlockFirepitGetFireWoodQuanityPatch
	{
		[HarmonyPrefix]
		static bool Prefix(ref int __result, IWorldAccessor world, BlockPos pos)
		{
			// Get the ground storage at the specified position
			var blockEntityGroundStorage = world.BlockAccessor.GetBlockEntity<BlockEntityGroundStorage>(pos);
			// The base is the stack size of slot 0 only. Missing storage or an empty first slot
			// gives 0 with no bonus.
			int base_fuel = blockEntityGroundStorage?.Inventory[0]?.StackSize ?? 0;
			double bonus_fuel = 0; // aged firewood gets a 25% fuel quantity bonus

			if (base_fuel != 0)
			{
				foreach (ItemSlot slot in blockEntityGroundStorage.Inventory)
				{
					if (slot.Itemstack?.Item.Code == "game:agedfirewood")
					{
						bonus_fuel += slot.StackSize * 0.25f;
					}
				}
			}
			// Convert.ToInt32 rounds half to even, so 10 aged firewood (10 + 2.5) gives 12.
			__result = Convert.ToInt32(base_fuel + bonus_fuel);

			return false;
		}
	}


	[HarmonyPatch(typeof(InventoryGeneric), "GetTransitionSpeedMul")]
    public static class InventoryGenericGetTransitionSpeedMulPatch
    {
        [HarmonyPrefix]
        static bool Prefix(InventoryGeneric __instance, EnumTransitionType transType, ItemStack stack, ref float __result)
        {
			if (transType == EnumTransitionType.Dry)
			{
				// Rain reaching this height means open sky, which gives a quarter drying speed.
				// Sheltered firewood dries at the normal rate.
				if (stack?.Item is ItemFirewood) 
				{
					// firewood under open sky dries slower
					if (__instance.Pos != null && __instance.Api.World.BlockAccessor.GetRainMapHeightAt(__instance.Pos.X, __instance.Pos.Z) <= __instance.Pos.Y)
					{
						__result = 0.25f;
						return false;
					}
					__result = 1f;
					return false;
				}
			}
            // Other transition types and other items keep the original calculation.
            return true;
        }
    }
}
