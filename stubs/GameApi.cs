// Stands in for the game's API (the types and members that the mod names) and, as ServerWorld, its server.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Vintagestory.API.Common;
using Vintagestory.API.Datastructures;
using Vintagestory.API.MathTools;
using Vintagestory.API.Server;

namespace Vintagestory.API.Common
{
	public enum EnumAppSide { Server, Client }
	public enum EnumItemClass { Block, Item }
	public enum EnumTransitionType { Perish, Dry }

	public record ModInfo(string ModID);

	public record Mod(ModInfo Info);

	public abstract class ModSystem
	{
		public Mod Mod;

		public virtual double ExecuteOrder() => 0.1;
		public virtual void Start(ICoreAPI api) { }
		public virtual void AssetsLoaded(ICoreAPI api) { }
		public virtual void AssetsFinalize(ICoreAPI api) { }
		public virtual void Dispose() { }
	}

	public interface ICoreAPI
	{
		IWorldAccessor World { get; }
		EnumAppSide Side { get; }
		void RegisterBlockClass(string blockClassName, Type blockType);
	}

	public interface IWorldAccessor
	{
		List<GridRecipe> GridRecipes { get; }
		List<Item> Items { get; }
		IBlockAccessor BlockAccessor { get; }
		Item GetItem(AssetLocation code);
		Block GetBlock(AssetLocation code);
	}

	public interface IBlockAccessor
	{
		T GetBlockEntity<T>(BlockPos pos) where T : class;
		int GetRainMapHeightAt(int posX, int posZ);
	}

	// "domain:path", by default in "game"; compares equal to an equal code or string.
	public record AssetLocation
	{
		public string Domain;
		public string Path;

		public AssetLocation(string code)
		{
			int colon = code.IndexOf(':');
			Domain = colon < 0 ? "game" : code[..colon];
			Path = code[(colon + 1)..];
		}

		public static implicit operator AssetLocation(string code) => new(code);
		public bool BeginsWith(string domain, string partialPath) => Domain == domain && Path.StartsWith(partialPath);
		public override string ToString() => Domain + ":" + Path;
	}

	public class GridRecipe
	{
		public Dictionary<string, CraftingRecipeIngredient> Ingredients = new();

		public bool ResolveIngredients(IWorldAccessor world) => Ingredients.Values.All(ingredient => ingredient.Resolve(world, "grid recipe"));
	}

	public class CraftingRecipeIngredient
	{
		public AssetLocation Code;
		public string Name;
		public string[] AllowedVariants;

		public bool Resolve(IWorldAccessor world, string sourceForErrorLogging) => Code.Path.Contains('*') || world.GetItem(Code) != null || world.GetBlock(Code) != null;
	}

	public class CombustibleProperties
	{
		public float BurnDuration;
		public int BurnTemperature;
	}

	public class TransitionableProperties
	{
		public EnumTransitionType Type;
		public NatFloat FreshHours;
		public NatFloat TransitionHours;
		public JsonItemStack TransitionedStack;
	}

	public class JsonItemStack
	{
		public AssetLocation Code;
		public EnumItemClass Type;
		public ItemStack ResolvedItemstack;
	}

	public class CollectibleObject
	{
		public AssetLocation Code;
		public int Id;
		public CombustibleProperties CombustibleProps;
		public TransitionableProperties[] TransitionableProps;
		public JsonObject Attributes;
	}

	public class Item : CollectibleObject { }

	public class Block : CollectibleObject { }

	public class ItemStack
	{
		public Item Item;
		public int StackSize;

		/// <summary>
		/// Only the item with this id is looked up, through First, which throws when none matches.
		/// itemClass and stackAttributes are dropped here, whereas the game's stack keeps its class
		/// and attributes and can hold a block.
		/// </summary>
		public ItemStack(int id, EnumItemClass itemClass, int stacksize, TreeAttribute stackAttributes, IWorldAccessor resolver)
		{
			Item = resolver.Items.First(item => item.Id == id);
			StackSize = stacksize;
		}
	}

	public class ItemSlot
	{
		public ItemStack Itemstack;

		public int StackSize => Itemstack?.StackSize ?? 0;
	}

	public class InventoryGeneric : List<ItemSlot>
	{
		public BlockPos Pos;
		public ICoreAPI Api;

		/// <summary>
		/// Returns 1 for any type and stack; the game's inventory applies its transition speed
		/// modifiers here.
		/// </summary>
		public float GetTransitionSpeedMul(EnumTransitionType transType, ItemStack stack) => 1f;
	}
}

namespace Vintagestory.API.Server
{
	public interface ICoreServerAPI : ICoreAPI
	{
		void RegisterCraftingRecipe(GridRecipe recipe);
	}
}

namespace Vintagestory.API.Client
{
	public interface ICoreClientAPI : ICoreAPI { }
}

namespace Vintagestory.API.Common.Entities
{
	public class Entity { }
}

namespace Vintagestory.API.MathTools
{
	public record NatFloat(float avg, float var)
	{
		public static NatFloat createUniform(float averagevalue, float variance) => new(averagevalue, variance);
	}

	public record BlockPos(int X, int Y, int Z);
}

namespace Vintagestory.API.Datastructures
{
	public class TreeAttribute { }

	public class JsonObject(JToken token)
	{
		public JToken Token = token;
	}
}

namespace Vintagestory.GameContent
{
	public class ItemFirewood : Item { }

	public class BlockEntityGroundStorage
	{
		public InventoryGeneric Inventory;
	}

	public class BlockFirepit : Block
	{
		public int GetFireWoodQuanity(IWorldAccessor world, BlockPos pos) => world.BlockAccessor.GetBlockEntity<BlockEntityGroundStorage>(pos)?.Inventory[0].StackSize ?? 0;
	}

	public class BlockEntityFirepit
	{
		/// <summary>
		/// Moves a flat dt toward toTemp and stops there; the game's firepit steps faster the wider
		/// the gap between the two temperatures.
		/// </summary>
		public float changeTemperature(float fromTemp, float toTemp, float dt) => fromTemp < toTemp ? Math.Min(fromTemp + dt, toTemp) : Math.Max(fromTemp - dt, toTemp);
	}
}

namespace Vintagestory.Server
{
	public class ServerWorld : ICoreServerAPI, IWorldAccessor, IBlockAccessor
	{
		public EnumAppSide Side { get; set; } = EnumAppSide.Server;
		public IWorldAccessor World => this;
		public IBlockAccessor BlockAccessor => this;
		public List<GridRecipe> GridRecipes { get; } = new();
		public List<Item> Items { get; } = new();
		public List<Block> Blocks = new();
		public Dictionary<string, Type> BlockClasses = new();
		public HashSet<BlockPos> PlacedBlocks = new();
		public Dictionary<BlockPos, object> BlockEntities = new();

		public Item GetItem(AssetLocation code) => Items.FirstOrDefault(item => item.Code == code);
		public Block GetBlock(AssetLocation code) => Blocks.FirstOrDefault(block => block.Code == code);
		public T GetBlockEntity<T>(BlockPos pos) where T : class => BlockEntities.GetValueOrDefault(pos) as T;
		public int GetRainMapHeightAt(int posX, int posZ) => PlacedBlocks.Where(pos => pos.X == posX && pos.Z == posZ).Select(pos => pos.Y).DefaultIfEmpty(0).Max();
		public void RegisterBlockClass(string blockClassName, Type blockType) => BlockClasses[blockClassName] = blockType;
		public void RegisterCraftingRecipe(GridRecipe recipe) => GridRecipes.Add(recipe);
	}
}
