/*
 * When a sneaking player uses it on a chest they may build on, the registered item replaces the
 * chest with this mod's chest or labeled chest and moves the contents across. The mod system
 * registers the class on both sides, and the item's interact handler does all the work. The
 * handler runs its checks in order: player, sneak, claim access, chest code, block entity and
 * tier. The client stops once these pass, and only the server swaps the block. Before the old
 * block is cleared, the server saves its facing, column count, reinforcement, label fields and
 * inventory, then reapplies them to the new container.
 */
using System;
using Vintagestory.API.Common;
using Vintagestory.API.Common.Entities;
using Vintagestory.API.Util;
using Vintagestory.API.Client;
using Vintagestory.API.Server;
using Vintagestory.GameContent;
using Vintagestory.API.MathTools;
using Vintagestory.API.Config;
using Vintagestory.API.Datastructures;
using System.Linq;
using Vintagestory.API;
using Vintagestory.ServerMods.NoObf;
using Vintagestory.ServerMods;
using Vintagestory.API.Common.CommandAbbr;
using HarmonyLib;

namespace ExtraChests
{
    public class ExtraChests : ModSystem
    {
        public override void Start(ICoreAPI api)
        {
            base.Start(api);
            // Start runs on both client and server, so each side creates this item with the
            // ChestUpgrade class.
            api.RegisterItemClass("ChestUpgrade", typeof(ChestUpgrade));
        }
    }

    public class ChestUpgrade : Item
    {
        public bool IsBlockValidChest(Block b)
        {
            string code = b.Code.ToString();
            // Codes are compared as "domain:path" text by prefix, so every variant such as
            // "game:chest-east" matches.
            return code.StartsWith("game:chest") || code.StartsWith("game:labeledchest") || code.StartsWith("extrachests:chest") || code.StartsWith("extrachests:labeledchest");
        }
        public bool IsBlockLabeledChest(Block b)
        {
            string code = b.Code.ToString();
            return code.StartsWith("game:labeledchest") || code.StartsWith("extrachests:labeledchest");
        }
        public override void OnHeldInteractStart(ItemSlot slot, EntityAgent byEntity, BlockSelection blockSel, EntitySelection entitySel, bool firstEvent, ref EnumHandHandling handling)
        {


            // The player object is needed later for the claim check, the game mode and the
            // reinforcement calls.
            IPlayer byPlayer = byEntity.World.PlayerByUid((byEntity as EntityPlayer).PlayerUID);
            if (byPlayer == null)
            {
                return;
            }
            // This upgrade item will only use its power if the player is sneaking.
            if (!byEntity.Controls.Sneak)
            {
                return;
            }
            // This upgrade will only use its power if the player has access to the chest.
            if (blockSel == null || !byEntity.World.Claims.TryAccess(byPlayer, blockSel.Position, EnumBlockAccessFlags.BuildOrBreak))
            {
                return;
            }
            // This code checks to see that the block being used with this upgrade is valid/correct.
            Block block = api.World.BlockAccessor.GetBlock(blockSel.Position);
            if (!IsBlockValidChest(block))
            {
                return;
            }
            BlockEntityGenericTypedContainer container = api.World.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGenericTypedContainer;
            if (container == null){
                return;
            }
            // The lookup key is the last dash-separated part of this item's code, so an item
            // ending in "-copper" reads requiredTier.copper. The chest's type must contain that
            // text as a substring.
            string requiredTier = this.Attributes["requiredTier"][LastCodePart(0)].ToString();
            if (!container.type.Contains(requiredTier)){
                // Only the client shows the error; the server returns silently and leaves handling
                // unchanged.
                ICoreClientAPI capi = api as ICoreClientAPI;
                if (capi != null) {
                    capi.TriggerIngameError(this, "wrongchesttier", "Incorrect chest tier for this upgrade.");
                    handling = EnumHandHandling.Handled;
                }
                return;
            }
            // This code checks to see if this method is being ran on the client. If so, it will end the method.
            if (api.Side == EnumAppSide.Client)
            {
                // Marking the interaction handled on the client, with no world change, leaves the
                // block swap to the server.
                handling = EnumHandHandling.Handled;
                return;
            }
            // This 'if' block prevents the upgrading if the chest is opened by another player.
            if (container.Inventory.openedByPlayerGUIds.Count > 0)
            {
                return;
            }
            Block newBlock;
            BlockEntityLabeledChest labeledChest = container as BlockEntityLabeledChest;
            int chestColor = 0;
            string text = "";
            if (labeledChest != null)
            {
                // The east-facing variant is always placed, and the saved MeshAngle restores the
                // real facing afterwards.
                newBlock = api.World.GetBlock(new AssetLocation("extrachests:labeledchest-east"));
                // Harmony's Traverse reads the label's color and text fields by reflection before
                // the old block entity is removed.
                chestColor = Traverse.Create(labeledChest).Field("color").GetValue<int>();
                text = Traverse.Create(labeledChest).Field("text").GetValue<string>();
            }
            else
            {
                newBlock = api.World.GetBlock(new AssetLocation("extrachests:chest-east"));
            }

            if (newBlock != null)
            {
                if (!(byEntity is EntityPlayer) || byPlayer.WorldData.CurrentGameMode != EnumGameMode.Creative)
                {
                    slot.TakeOut(1);
                    slot.MarkDirty();
                }
                // These values must be read now, because clearing the block below removes the old
                // block entity.
                float meshAngle = container.MeshAngle;
                int prevColumns = container.quantityColumns;
                ModSystemBlockReinforcement reinforcementSystem = api.ModLoader.GetModSystem<ModSystemBlockReinforcement>();
                BlockReinforcement reinforcement = null;
                if (reinforcementSystem != null)
                {
                    reinforcement = reinforcementSystem.GetReinforcment(blockSel.Position);
                }
                InventoryBase oldInventory = container.Inventory;
                // The position is set to block id 0 first, and the new block is placed as a
                // separate step.
                api.World.BlockAccessor.SetBlock(0, blockSel.Position);

                ItemStack stack = new ItemStack(this);
                // The new container takes its type from this stack's "type" attribute, so the
                // upgrade's last code part sets the new chest's tier.
                stack.Attributes.SetString("type", LastCodePart(0));

                api.World.BlockAccessor.SetBlock(newBlock.Id, blockSel.Position, stack);
                BlockEntityGenericTypedContainer newContainer = api.World.BlockAccessor.GetBlockEntity(blockSel.Position) as BlockEntityGenericTypedContainer;
                if (newContainer != null)
                {
                    newContainer.MeshAngle = meshAngle;
                    // The reinforcement was read before the swap, so its strength and lock are
                    // applied again here in the acting player's name.
                    if (reinforcement != null)
                    {
                        if (reinforcement.Strength > 0)
                        {
                            reinforcementSystem.StrengthenBlock(blockSel.Position, byPlayer, reinforcement.Strength);
                        }
                        if (reinforcement.Locked)
                        {
                            reinforcementSystem.TryLock(blockSel.Position, byPlayer, reinforcement.LockedByItemCode);
                        }
                    }
                    BlockEntityLabeledChest newLabeledChest = newContainer as BlockEntityLabeledChest;
                    // The label is restored only when it had text; the color of a blank label is
                    // not carried over.
                    if (newLabeledChest != null && text != "")
                    {
                        Traverse.Create(newLabeledChest).Field("color").SetValue(chestColor);
                        Traverse.Create(newLabeledChest).Field("text").SetValue(text);
                    }

                    int column = 0;
                    int k = 0;
                    // For example, moving from 4 to 6 columns gives an overflow of 2. Each row of
                    // 4 old slots then fills new slots 0–3, 6–9 and so on, and the last 2 slots of
                    // each row are left as the new container's own.
                    int overflow = newContainer.quantityColumns - prevColumns;
                    int newColumns = newContainer.quantityColumns;
                    bool overFlowEndLoop = false;

                    // This is the inventory transferring code
                    if (overflow > 0)
                    {
                        for (int i = 0; i < oldInventory.Count; i++)
                        {
                            column ++;
                            
                            // This part has to do with determining if we should place an item in a new row or not due to the new chest having more columns.
                            if (overflow > 0 && column > newColumns - overflow)
                            {
                                // A column past the old width advances k without using an item,
                                // and i-- retries the same old slot. When the column reaches the
                                // new width it wraps to 0.
                                if (column >= newColumns)
                                {
                                    column = 0;
                                }
                                k++;
                                i--;
                            }
                            else
                            {
                                // This fixes a bug where the players items would spill into other rows due to a higher amount of columns.
                                if (k > newContainer.Inventory.Count - 1)
                                {
                                    // When k runs past the new inventory, the flag makes the
                                    // straight copy below run too, and that copy replaces the
                                    // padded layout.
                                    overFlowEndLoop = true;
                                    break;
                                }
                                newContainer.Inventory[k] = oldInventory[i];
                                k++;
                            }
                        }
                    }
                    // This code will be used if the new chest has fewer or the same amount of columns as the old one
                    if (overflow <= 0 | overFlowEndLoop)
                    {
                        // Slots are copied one for one by index. Extra new slots get fresh empty
                        // slots, and old slots at or past the new count are not carried over.
                        for (int i = 0; i < newContainer.Inventory.Count; i++)
                        {
                            // The old slot objects themselves are assigned, not only their stacks.
                            newContainer.Inventory[i] = i < oldInventory.Count ? oldInventory[i] : new ItemSlot(newContainer.Inventory);
                        }
                    }
                    // MarkDirty(true) sends the new contents and state to clients and redraws the
                    // block; the reinforce sound plays near the player.
                    newContainer.MarkDirty(true);
                    api.World.PlaySoundAt(new AssetLocation("game:sounds/tool/reinforce"), byEntity, null, true, 16, 1f);
                }
            }
        }
    }
}
