/*
 * Draws the in-game immediate-mode overlay: screen-projected labels and icons, tool action hints
 * with their ingredient counts, survival warnings, seat and cockpit HUD readouts, and a debug
 * status panel. Everything is gated first by game stage, the showgui flag and the pause flag, then
 * each layer is drawn in a fixed order, so later layers paint over earlier ones. The method
 * assigns no fields itself. It reads state from netctrl, gamectrl, datactrl, the interact hit
 * record, the inventory arrays and the refs material and camera holders, and rebuilds every string
 * on each pass. World positions are projected through refs.pl.camera2 and the y axis is flipped,
 * because GUI rectangles start at the top-left while screen points start at the bottom-left.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public partial class PLAYER_Control : MonoBehaviour
{
	/// <summary>
	/// Unity can call OnGUI more than once per frame, once for each GUI event such as layout and
	/// repaint. Every dictionary walk and string concatenation below therefore repeats on each of
	/// those calls.
	/// </summary>
	private void OnGUI()
	{
		// Nothing at all is drawn until the network game stage reaches Sandbox, and nothing is
		// drawn while the overlay is hidden or the game is paused.
		if (netctrl.gamestage >= GameStage.Sandbox)
		{
			if (this.showgui)
			{
				if (!this.gamepause)
				{
					// The queue readout needs the network layer to be able to send. A negative
					// value in either component from getnetwindowsize suppresses the label.
					bool cansend = netctrl.cansend;
					if (cansend)
					{
						Vector2Int netwindowsize = netctrl.getnetwindowsize();
						if (netwindowsize.x > -1 && netwindowsize.y > -1)
						{
							// The x component is shown after the up arrow and the y component
							// after the down arrow, at 1% of the width and 12.5% of the height
							// from the top-left corner.
							GUI.Label(new Rect(Screen.width * 0.01f, Screen.height * 0.125f, 1000f, 1000f), "NET QUEUE: ↑" + netwindowsize.x.ToString() + " ↓" + netwindowsize.y.ToString());
						}
					}
					// Only message ids with a nonzero count get a row, and msgrow advances only
					// for those, so rows pack without gaps. For counts [0,3,0,7], "1:3" is drawn
					// at y 100 and "3:7" at y 115.
					if (this.showdebug && netctrl.ismultiplayer)
					{
						int msgrow = 0;
						GUI.Label(new Rect(300f, 85f, 20f, 20f), "Net msg. counts:", this.guiStyle);
						for (int i = 0; i < netctrl.msgcounts.Length; i++)
						{
							if (netctrl.msgcounts[i] > 0)
							{
								GUI.Label(new Rect(30f, 100 + msgrow * 15, 100f, 20f), i.ToString() + ":" + netctrl.msgcounts[i].ToString(), this.guiStyle);
								msgrow++;
							}
						}
					}
					if (this.showdebug)
					{
						foreach (Active_Marker marker in gamectrl.markers.Values)
						{
							// The debug "+" goes only on markers whose name and image are both
							// empty; named or imaged markers get nothing here.
							if (marker.name.Length < 1 && marker.image.Length < 1)
							{
								// A positive z from WorldToScreenPoint means the point lies in
								// front of the camera. Points behind it would otherwise project to
								// mirrored screen positions, so every projected label in this
								// method checks z first.
								Vector3 markerscreenpos = this.refs.pl.camera2.WorldToScreenPoint(marker.transf.position);
								if (markerscreenpos.z > 0f)
								{
									// Screen.height minus the projected y converts to GUI space.
									// The -4 offsets shift the small glyph so it sits roughly over
									// the projected point.
									GUI.Label(new Rect(markerscreenpos.x - 4f, Screen.height - markerscreenpos.y - 4f, 30f, 30f), "+");
								}
							}
						}
					}
					if (this.showdebug)
					{
						// Every vehicle gets an "o-o" glyph in debug mode, with no distance limit.
						foreach (IVehicle vehicle in gamectrl.vehicles.Values)
						{
							Vector3 vehiclescreenpos = this.refs.pl.camera2.WorldToScreenPoint(vehicle.transf.position);
							if (vehiclescreenpos.z > 0f)
							{
								GUI.Label(new Rect(vehiclescreenpos.x - 4f, Screen.height - vehiclescreenpos.y - 4f, 30f, 30f), "o-o");
							}
						}
					}
					// Player name tags are hidden while interacting, while the network cannot
					// send, or when hideplayernames is set.
					if (!this.interact.isinteracting)
					{
						bool netcansend = netctrl.cansend;
						if (netcansend)
						{
							if (!this.hideplayernames)
							{
								// The player list is walked through an explicit enumerator, and
								// only slots flagged inuse are drawn.
								using (IEnumerator<NETWORK_Control.MPPlayer> mpplayerenum = ((IEnumerable<NETWORK_Control.MPPlayer>)netctrl.mpplayers).GetEnumerator())
								{
									while (mpplayerenum.MoveNext())
									{
										NETWORK_Control.MPPlayer p = mpplayerenum.Current;
										bool inuse = p.inuse;
										if (inuse)
										{
											Vector3 headoffset = p.head.position - this.transf.position;
											float mag = headoffset.magnitude;
											// A name is shown when debug is on, when the proximity
											// filter is off, or when the head is within 10000
											// units. The distance is a true magnitude, not a
											// squared one.
											if (this.showdebug || !this.shownamesonproximityonly || mag <= 10000f)
											{
												Vector3 headscreenpos = this.refs.pl.camera2.WorldToScreenPoint(p.head.position);
												if (headscreenpos.z > 0f)
												{
													GUI.Label(new Rect(headscreenpos.x - 11f, Screen.height - headscreenpos.y - 10f, 100f, 100f), p.name);
												}
											}
										}
									}
								}
							}
						}
					}
					// Mission highlights are hidden while interacting. Entries with a null
					// transform are skipped.
					if (!this.interact.isinteracting)
					{
						using (List<GAME_Control.HighlightedMissionGo>.Enumerator missiongoenum = gamectrl.missionhighlatego.GetEnumerator())
						{
							while (missiongoenum.MoveNext())
							{
								GAME_Control.HighlightedMissionGo mgo = missiongoenum.Current;
								if (mgo.tr != null)
								{
									Vector3 mgoscreenpos = this.refs.pl.camera2.WorldToScreenPoint(mgo.tr.position);
									if (mgoscreenpos.z > 0f)
									{
										// The text starts 90 px right of the projected point. The
										// icon below spans from 40 px left to 86 px right (126 px
										// wide), so the text begins just past the icon's right
										// edge.
										GUI.Label(new Rect(mgoscreenpos.x + 90f, Screen.height - mgoscreenpos.y - 33f, 600f, 600f), "<size=50><color=white>" + mgo.text + "</color></size>");
									}
									if (mgoscreenpos.z > 0f)
									{
										GUI.DrawTexture(new Rect(mgoscreenpos.x - 40f, Screen.height - mgoscreenpos.y - 40f, 126f, 126f), this.refs.mat.highlightimg);
									}
								}
							}
						}
					}
					// Asteroid scan labels appear in debug mode with a fixed range of 100000, or
					// when magboots is 6 and a cockpit ship is set, in which case the ship's
					// sensorrange is used instead.
					if (this.showdebug || (this.magboots == 6 && this.drivecockpit_ship != null))
					{
						float scanrange = 0f;
						int targetasteroidid = -1;
						Vector3 selfpos = this.transf.position;
						if (this.showdebug)
						{
							scanrange = 100000f;
						}
						else
						{
							scanrange = this.drivecockpit_ship.sensorrange;
                            // The ship's targetid is only kept when targettype is 18; otherwise -1
                            // is used, so no asteroid matches it.
                            targetasteroidid = this.drivecockpit_ship.targettype == 18 ? this.drivecockpit_ship.targetid : -1;
						}
						// A scan range of 10 or less draws no asteroid labels at all.
						if (scanrange > 10f)
						{
							foreach (Active_Asteroid asteroid in gamectrl.asteroids.Values)
							{
								Vector3 asteroidpos = asteroid.obj.transform.position;
								Vector3 asteroidoffset = selfpos - asteroidpos;
								float asteroiddist = asteroidoffset.magnitude;
								// The negated comparison keeps asteroids whose distance equals the
								// range, as well as those closer.
								if (!(asteroiddist > scanrange))
								{
									Vector3 asteroidscreenpos = this.refs.pl.camera2.WorldToScreenPoint(asteroidpos);
									if (asteroidscreenpos.z > 0f)
									{
										// Each label shows the main resource and the formatted
										// distance. The targeted asteroid also gets resname three
										// lines further down.
										GUI.Label(new Rect(asteroidscreenpos.x - 11f, Screen.height - asteroidscreenpos.y - 10f, 190f, 190f), " O    " + asteroid.mainresource + "\n\t" + Utils.disttostring(asteroiddist) + ((targetasteroidid == asteroid.id) ? ("\n\n\n" + asteroid.resname) : ""));
									}
								}
							}
						}
					}
					SHIP_Control ship;
					// Automaton labels need a docked ship id that is present in gamectrl.ships,
					// and none are drawn while interacting.
					if (!this.interact.isinteracting && this.dockedidship > -1 && gamectrl.ships.ContainsKey(this.dockedidship))
					{
						ship = gamectrl.ships[this.dockedidship];
						// For each block key in datactrl.automatonblocks, the lookups expect
						// ship.scripts to hold an entry for that key and ship.cubes to hold an
						// entry for each component key in it.
						foreach (int key in datactrl.automatonblocks)
						{
							foreach (KeyValuePair<int, IComp> automatonentry in ship.scripts[key])
							{
								Transform cubetr = ship.cubes[automatonentry.Key].cubetr;
								// The label is lifted 1.2 units along the cube's own up axis, so
								// it follows the block's orientation rather than world up.
								Vector3 labelpos = cubetr.position + cubetr.up * 1.2f;
								Vector3 labelscreenpos = this.refs.pl.camera2.WorldToScreenPoint(labelpos);
								if (labelscreenpos.z > 0f && labelscreenpos.z > 0f)
								{
									GUI.Label(new Rect(labelscreenpos.x - 11f, Screen.height - labelscreenpos.y - 10f, 100f, 100f), "AX-" + automatonentry.Key.ToString(), this.guiStylemedium);
								}
							}
						}
					}
					// item slot 1 == toolbelt
					if (!this.interact.isinteracting && this.dockedidship > -1 && gamectrl.ships.ContainsKey(this.dockedidship) && this.magboots != 6 && this.magboots != 11 && this.inv[1][this.beltselect].type > 0  && datactrl.itemiddata[this.inv[1][this.beltselect].type].type == "tool")
					{
						// This branch is reached only when docked, not in the magboots 6 or 11
						// states, and holding a belt item whose item type is "tool". It draws
						// repair and breach icons for that ship.
						ship = gamectrl.ships[this.dockedidship];
						foreach (Run_Comp shipcomp in ship.cubes)
						{
							// Only components that are in use and flagged damaged or red-damaged
							// get an icon. The red texture takes priority over yellow, and yellow
							// over the plain icon.
							if (shipcomp.inuse && (shipcomp.isdamaged || shipcomp.isdamagedred))
							{
								Vector3 comppos = shipcomp.cube.transform.position;
								Vector3 compscreenpos = this.refs.pl.camera2.WorldToScreenPoint(comppos);
								if (compscreenpos.z > 0f)
								{
									Vector3 compoffset = this.transf.position - comppos;
									// The squared distance is clamped to 4..64, so size = 20 + (64
									// - d²) * 1.5. At 2 units this gives 110 px, at 5 units (d² =
									// 25) 78.5 px, and at 8 units or more 20 px.
									float compdistsq = Mathf.Clamp(compoffset.sqrMagnitude, 4f, 64f);
									float iconsize = 20f + (64f - compdistsq) * 1.5f;
									GUI.DrawTexture(new Rect(compscreenpos.x - iconsize * 0.5f, Screen.height - compscreenpos.y - iconsize * 0.5f, iconsize, iconsize), shipcomp.isdamagedred ? this.refs.mat.repairiconred : shipcomp.isdamageyellow ? this.refs.mat.repairiconyellow : this.refs.mat.repairicon);
								}
							}
						}
                        // add breaches (all)
                        foreach (BreachData breachData in ship.breaches_list)
                        {
							// Every breach in breaches_list is shown regardless of component
							// state, placed at its node position.
							Vector3 breachpos = breachData.node.pos;
							Vector3 breachpos_ = this.refs.pl.camera2.WorldToScreenPoint(breachpos);
							if (breachpos_.z > 0f)
							{
								Vector3 breachoffset = this.transf.position - breachpos;
								float breachdistsq = Mathf.Clamp(breachoffset.sqrMagnitude, 4f, 64f);
								// Same clamp, with size = 10 + (64 - d²) * 0.7: 52 px at 2 units
								// or closer, 10 px at 8 units or more.
								float breachiconsize = 10f + (64f - breachdistsq) * 0.7f;
								// The icon is red above 300 damage and yellow above 50, so a
								// breach with 120 damage gets the yellow icon.
								GUI.DrawTexture(new Rect(breachpos_.x - breachiconsize * 0.5f, Screen.height - breachpos_.y - breachiconsize * 0.5f, breachiconsize, breachiconsize), breachData.damage > 300 ? this.refs.mat.breachiconred : breachData.damage > 50 ? this.refs.mat.breachiconyellow : this.refs.mat.breachicon);
							}
						}
					}
					// While the crosshair is "c_plant", the selected belt item's seed recipe is
					// listed under the screen centre.
					if (this.interact.crosshair == "c_plant")
					{
						int beltitemtype = this.inv[1][this.beltselect].type;
						if (beltitemtype > 0)
						{
							Data_Item seeditem = datactrl.itemiddata[beltitemtype];
							string seeddata = seeditem.seeddata;
							if (seeddata != null && seeddata.Length > 0)
							{
								// seeddata is split on ';'. Its fourth field (index 3) is a comma
								// list of name,count pairs, so at least four fields are required.
								string[] seedparts = seeddata.Split(';', StringSplitOptions.None);
								if (seedparts.Length > 3)
								{
									string[] ingredparts = seedparts[3].Split(',', StringSplitOptions.None);
									// j steps by 2 over the pairs. Rows are placed at j * 10, so
									// each ingredient sits 20 px below the previous one. For
									// "x,2,y,1" the code draws x needing 2, then y needing 1.
									for (int j = 0; j < ingredparts.Length; j += 2)
									{
										Data_Item ingreditem = datactrl.itemdata[ingredparts[j]];
										int neededcount = int.Parse(ingredparts[j + 1]);
										// Available count is the personal itemcount plus the
										// ship's count when accesstoshipinventory is set. The row
										// is red when that total is below the need.
										int havecount = this.itemcount[ingreditem.index] + (this.accesstoshipinventory ? this.shipitemcount[ingreditem.index] : 0);
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 + 250 + j * 10), 340f, 30f), "<color=" + ((havecount < neededcount) ? "red" : "white") + ">" + ingreditem.name + " " + havecount.ToString() + "/" + neededcount.ToString() + "</color>", this.guiStyle);
									}
								}
							}
						}
					}
					// Grow timers are shown only for entity type 1 aimed at a block type whose
					// growcount is positive, and only when the ship's storegrow1 has an entry for
					// that block.
					if (this.interact.entitytype == 1 && this.interact.blocktype > 0)
					{
						if (datactrl.blockiddata[this.interact.blocktype].growcount > 0)
						{
							ship = gamectrl.ships[this.interact.entityid];
							if (ship.storegrow1.ContainsKey(this.interact.blockid))
							{
								List<GrowData> growlist = ship.storegrow1[this.interact.blockid];
								if (growlist.Count > 0)
								{
									// Only the first grow entry is read, and it is shown only with
									// a positive item type and more than one unit of time
									// remaining.
									if (growlist[0] != null && growlist[0].itemtype > 0 && growlist[0].time > 1)
									{
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 + 40), 340f, 100f), datactrl.itemiddata[growlist[0].itemtype].name + "\nGrow in " + Utils.formattime(growlist[0].time), this.guiStyle);
									}
								}
							}
						}
					}
					// Tool hints require entity type 1, no active interaction, a state other than
					// magboots 6 or 11, a selected belt item of type "tool" with at least one tool
					// entry, and a known ship id.
					if (this.interact.entitytype == 1)
					{
						if (!this.interact.isinteracting && this.magboots != 6 && this.magboots != 11 && this.inv[1][this.beltselect].type > 0)
						{
							Data_Item toolitem = datactrl.itemiddata[this.inv[1][this.beltselect].type];
							if (toolitem.type == "tool" && toolitem.tools != null && toolitem.tools.Length != 0 && gamectrl.ships.ContainsKey(this.interact.entityid))
							{
								ship = gamectrl.ships[this.interact.entityid];
								bool shipisplayerfaction = ship.shipfaction == this.playerfaction;
								// For hull hits (type 5) on a ship with a planned design longer
								// than two characters, a green "+" marks a hullhit2 point that is
								// outside the current hull but inside the plan. Otherwise a red
								// "-" marks a hullhit1 point that is inside the hull but outside
								// the plan.
								if (this.interact.type == 5 && ship.planneddesign != null && ship.planneddesign.Length > 2)
								{
									if (!ship.isinside_localpos(this.interact.hullhit2) && ship.isinsideplanned_localpos(this.interact.hullhit2))
									{
										GUI.Label(new Rect((float)(Screen.width / 2), Screen.height * 0.4205f, 600f, 50f), "<color=green>+</color>", this.guiStylelarge);
									}
									else
									{
										if (ship.isinside_localpos(this.interact.hullhit1) && !ship.isinsideplanned_localpos(this.interact.hullhit1))
										{
											GUI.Label(new Rect((float)(Screen.width / 2), Screen.height * 0.4205f, 600f, 50f), "<color=red>-</color>", this.guiStylelarge);
										}
									}
								}
								// tooltext accumulates one line per applicable action, and
								// targetlabel becomes a bracketed header. toolontarget records
								// whether the running tool action matches what is being aimed at.
								string tooltext = "";
								string targetlabel = "";
								bool toolontarget = false;
								// One flag per mouse slot. Slots are clamped to 0..2, so slot 5
								// shares flag 2 and slot -1 shares flag 0. Once an action claims a
								// slot, later tools on that slot are skipped.
								bool[] slotused = new bool[3];
								for (int k = 0; k < toolitem.tools.Length; k++)
								{
									Data_Item_Tool tooldata = toolitem.tools[k];
									// A tool entry is skipped when the aimed distance exceeds its
									// range or when its clamped slot is already claimed.
									if (!(this.interact.distance > tooldata.range || slotused[Mathf.Clamp(tooldata.slot, 0, 2)]))
									{
										string actionname = tooldata.action;
										// Morale above 95 gives 100 and above 90 gives 50,
										// otherwise 0. Morale 93 therefore appends "+50%"; at 0 no
										// bonus suffix is added.
										int moralepct = (this.playermorale > 95f) ? 100 : ((this.playermorale > 90f) ? 50 : 0);
										// On a ship of the player's own faction, "dismantle" is
										// renamed "disassemble". The rename also affects the
										// toolaction comparisons further down.
										if (actionname == "dismantle" && ship.shipfaction == this.playerfaction)
										{
											actionname = "disassemble";
										}
										// Breach targets (type 10) list the breach damage from
										// ship.breaches. This branch does not claim a slot, and it
										// matches the running tool against interact.blockid.
										if (this.interact.type == 10)
										{
                                            // breach with block
											if (actionname == "fixbreach" && ship.breaches.ContainsKey(this.interact.blockid))
											{
												BreachData breachData = ship.breaches[this.interact.blockid];
												string breachlabel = "Fix breach M";
												int toolslot = tooldata.slot;
												tooltext = string.Concat(new string[]
												{
													tooltext,
													breachlabel,
													toolslot.ToString(),
													" Damage:",
													breachData.damage.ToString(),
													(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
													"\n"
												});
											}
											if (this.toolaction == actionname && this.interact.blockid == this.toolid)
											{
												toolontarget = true;
											}
										}
										// Block targets (type 1) resolve the component and its
										// block data, and the block name becomes the header. The
										// actions form an else-if chain; destroy and dismantle are
										// tested separately after it.
										if (this.interact.type == 1)
										{
											Run_Comp targetcomp = ship.cubes[this.interact.blockid];
											Data_Block targetblock = datactrl.blockiddata[targetcomp.type];
											targetlabel = targetblock.name;
											if (actionname == "pickup")
											{
												// Pickup is offered only on the player's own faction
												// ship, and only when the block names a pickup item
												// that exists in itemdata.
												if (shipisplayerfaction && targetblock.pickupitem != null && datactrl.itemdata.ContainsKey(targetblock.pickupitem))
												{
													tooltext = string.Concat(new string[]
													{
														tooltext,
														"Action M",
														tooldata.slot.ToString(),
														": Pickup ",
														targetblock.name,
														(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
														"\n"
													});
													slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
												}
											}
											else
                                            {
												if (actionname == "repair")
												{
													// Repair is offered below max hp on non-breach
													// blocks. The percentage is rounded up: hp 37 of 120
													// gives 30.83, shown as 31%.
													if (targetcomp.hp < targetblock.maxhp && !targetblock.isbreach)
													{
														tooltext = string.Concat(new string[]
														{
															tooltext,
															"Action M",
															tooldata.slot.ToString(),
															": Repair, HP:",
															Mathf.CeilToInt((float)targetcomp.hp * 100f / (float)targetblock.maxhp).ToString(),
															"%",
															(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
															"\n"
														});
														slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
													}
												}
												else
												{
													if (actionname == "fixbreach")
													{
														bool isbreach = targetblock.isbreach;
														if (isbreach)
														{
															// The "fixbreachblock" recipe lists each ingredient
															// as have/need. A row is green when the available
															// total covers the count and red otherwise.
															Ingredient[] ingred = datactrl.recipedata["fixbreachblock"].ingred;
															string breachingreds = "";
															foreach (Ingredient ingredient in ingred)
															{
																int breachhave = this.itemcount[ingredient.type] + (this.accesstoshipinventory ? this.shipitemcount[ingredient.type] : 0);
																breachingreds = string.Concat(new string[]
																{
																	breachingreds,
																	"<color=",
																	(breachhave >= ingredient.count) ? "green" : "red",
																	">",
																	breachhave.ToString(),
																	"/",
																	ingredient.count.ToString(),
																	" ",
																	datactrl.itemiddata[ingredient.type].name,
																	"</color>   "
																});
															}
															tooltext = string.Concat(new string[]
															{
																tooltext,
																"Action M",
																tooldata.slot.ToString(),
																": Fix hull breach.  ",
																breachingreds,
																(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
																"\n"
															});
															slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
														}
													}
													else
													{
														if (actionname == "adddeck")
														{
															// Add deck applies only to block index 175 and uses
															// the "adddeck" recipe's ingredients, counted from
															// personal and, if accessible, ship inventory.
															if (targetblock.index == 175)
															{
																Ingredient[] deckingred = datactrl.recipedata["adddeck"].ingred;
																string deckingreds = "";
																foreach (Ingredient deckingredient in deckingred)
																{
																	int deckhave = this.itemcount[deckingredient.type] + (this.accesstoshipinventory ? this.shipitemcount[deckingredient.type] : 0);
																	deckingreds = string.Concat(new string[]
																	{
																		deckingreds,
																		"<color=",
																		(deckhave >= deckingredient.count) ? "green" : "red",
																		">",
																		deckhave.ToString(),
																		"/",
																		deckingredient.count.ToString(),
																		" ",
																		datactrl.itemiddata[deckingredient.type].name,
																		"</color>   "
																	});
																}
																tooltext = string.Concat(new string[]
																{
																	tooltext,
																	"Action M",
																	tooldata.slot.ToString(),
																	": Add deck.  ",
																	deckingreds,
																	(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
																	"\n"
																});
																slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
															}
														}
														else
														{
															// Any action name starting with "move", or in the
															// next branch "rotate", matches, and the full name
															// is printed in parentheses.
															if (actionname.StartsWith("move"))
															{
																tooltext = string.Concat(new string[]
																{
																	tooltext,
																	"Action M",
																	tooldata.slot.ToString(),
																	": Move (",
																	actionname,
																	") block ",
																	targetblock.name,
																	(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
																	"\n"
																});
																slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
															}
															else
															{
																if (actionname.StartsWith("rotate"))
																{
																	tooltext = string.Concat(new string[]
																	{
																		tooltext,
																		"Action M",
																		tooldata.slot.ToString(),
																		": Rotate (",
																		actionname,
																		") block ",
																		targetblock.name,
																		(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
																		"\n"
																	});
																	slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
																}
																else
																{
																	// Upgrade is offered only at full hp and when an
																	// upgrade recipe exists. Each ingredient gets its
																	// own tabbed line, and the target name comes from
																	// blockdata keyed by the recipe output.
																	if (actionname == "upgrade" && targetcomp.hp == targetblock.maxhp && targetblock.upgraderecipe != null)
																	{
																		Data_Recipe upgraderecipe = targetblock.upgraderecipe;
																		string upgradeingreds = "";
																		foreach (Ingredient upgradeingredient in upgraderecipe.ingred)
																		{
																			int upgradehave = this.itemcount[upgradeingredient.type] + (this.accesstoshipinventory ? this.shipitemcount[upgradeingredient.type] : 0);
																			upgradeingreds = string.Concat(new string[]
																			{
																				upgradeingreds,
																				"\n\t<color=",
																				(upgradehave >= upgradeingredient.count) ? "green" : "red",
																				">",
																				upgradehave.ToString(),
																				"/",
																				upgradeingredient.count.ToString(),
																				" ",
																				datactrl.itemiddata[upgradeingredient.type].name,
																				"</color> "
																			});
																		}
																		tooltext = string.Concat(new string[]
																		{
																			tooltext,
																			"Action M",
																			tooldata.slot.ToString(),
																			": Upgrade to ",
																			datactrl.blockdata[upgraderecipe.output].name,
																			": ",
																			upgradeingreds,
																			(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
																			"\n"
																		});
																		slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
																	}
																}
															}
														}
													}
												}
											}
											// Destroy applies to any block type here and always
											// claims its slot.
											if (actionname == "destroy")
											{
												tooltext = string.Concat(new string[]
												{
													tooltext,
													"Action M",
													tooldata.slot.ToString(),
													": Destroy ",
													targetblock.name,
													(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
													"\n"
												});
												slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
											}
											else
                                            {
                                                if (actionname == "dismantle" || actionname == "disassemble")
                                                {
                                                    // Dismantle or disassemble is refused for the
                                                    // "turret" identifier, breach blocks, block index
                                                    // 175 and persistentalien blocks.
                                                    if (targetblock.identifier != "turret" && !targetblock.isbreach && targetblock.index != 175 && !targetblock.persistentalien)
                                                    {
                                                        bool isplayerfaction = ship.shipfaction == this.playerfaction;
                                                        string partslist = "";
                                                        // Own-faction ships use the disassemble recipe,
                                                        // others the dismantle recipe. A null recipe leaves
                                                        // the parts list empty, but the action line is still
                                                        // shown.
                                                        Data_Recipe partsrecipe = isplayerfaction ? targetblock.disassemblerecipe : targetblock.dismantlerecipe;
                                                        if (partsrecipe != null)
                                                        {
                                                            Ingredient[] partsingred = partsrecipe.ingred;
                                                            foreach (Ingredient partingredient in partsingred)
                                                            {
                                                                partslist = partslist + partingredient.count.ToString() + "*" + datactrl.itemiddata[partingredient.type].name + "  ";
                                                            }
                                                        }
                                                        tooltext = string.Concat(new string[]
                                                        {
                                                        tooltext,
                                                        "Action M",
                                                        tooldata.slot.ToString(),
                                                        ": ",
                                                        isplayerfaction ? "Disassemble" : "Dismantle",
                                                        " ",
                                                        targetblock.name,
                                                        ":     ",
                                                        partslist,
                                                        (moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
                                                        "\n"
                                                        });
                                                        slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
                                                    }
                                                }
                                            }
                                            // and is tool active (after)
											if (this.toolaction == actionname && targetcomp.index == this.toolid)
											{
												// For block targets the running tool is matched
												// against the component's index, not against
												// interact.blockid as in the breach branch.
												toolontarget = true;
											}
										}
										else
                                        {
                                            // structural is allowed even if not tool active (all)
											if (this.interact.type == 5)
											{
												// addhull and removehull is for all, not just actively tool
												if (actionname == "addhull")
												{
													// Extend hull needs six patch plates. The count is
													// blue when above 5 and red otherwise, so 5
													// available shows a red "5/6".
													int patchplateindex = datactrl.itemdata["patchplates"].index;
													int patchplatecount = this.itemcount[patchplateindex] + (this.accesstoshipinventory ? this.shipitemcount[patchplateindex] : 0);
													targetlabel = "Hull";
													tooltext = string.Concat(new string[]
													{
														tooltext,
														"Action M",
														tooldata.slot.ToString(),
														": Extend hull  <color=",
														(patchplatecount > 5) ? "blue>" : "red>",
														patchplatecount.ToString(),
														"/6 Patchplates</color>",
														(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
														"\n"
													});
													slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
												}
												if (actionname == "removehull")
												{
													tooltext = string.Concat(new string[]
													{
														tooltext,
														"Action M",
														tooldata.slot.ToString(),
														": Remove hull",
														(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
														"\n"
													});
													targetlabel = "Hull";
													slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
												}
												// and is tool active
												if (this.toolaction == actionname)
												{
													// The position compared for hull actions depends on
													// the action: addhull uses rounded hullhit2,
													// removehull uses rounded hullhit1, and anything
													// else uses their midpoint.
													Vector3 hullpos = actionname == "addhull" ? Vector3Extensions.Round(this.interact.hullhit2) :
														actionname == "removehull" ? Vector3Extensions.Round(this.interact.hullhit1) :
                                                        (Vector3Extensions.Round(this.interact.hullhit1) + Vector3Extensions.Round(this.interact.hullhit2)) * 0.5f;
													// Half-unit coordinates are doubled into integers
													// and packed into one id. For example (1.5, 2, 0.5)
													// gives 3*10000 + 4*100 + 1 + 100000 = 130401, which
													// must equal toolid.
													if (Mathf.RoundToInt(hullpos.x * 2f) * 10000 + Mathf.RoundToInt(hullpos.y * 2f) * 100 + Mathf.RoundToInt(hullpos.z * 2f) + 100000 == this.toolid)
													{
														toolontarget = true;
													}
												}
												// Breach hull is listed after the tool-active check,
												// so it does not affect toolontarget.
												if (actionname == "breach")
												{
													tooltext = string.Concat(new string[]
													{
														tooltext,
														"Action M",
														tooldata.slot.ToString(),
														": Breach hull",
														(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
														"\n"
													});
													targetlabel = "Hull";
													slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
												}
											}
											else
                                            {
                                                // structural is allowed even if not tool active (all, continued)
												if (this.interact.type == 4)
												{
													// Deck targets (type 4) offer removedeck, and they
													// match the running tool through the midpoint of the
													// two rounded hit points, packed the same way as
													// hull ids.
													if (actionname == "removedeck")
													{
														tooltext = string.Concat(new string[]
														{
															tooltext,
															"Action M",
															tooldata.slot.ToString(),
															": Remove Deck",
															(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
															"\n"
														});
														targetlabel = "Deck";
														slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
													}
													// and is tool active
													if (this.toolaction == actionname)
													{
														Vector3 deckpos = (Vector3Extensions.Round(this.interact.hullhit1) + Vector3Extensions.Round(this.interact.hullhit2)) * 0.5f;
														if (Mathf.RoundToInt(deckpos.x * 2f) * 10000 + Mathf.RoundToInt(deckpos.y * 2f) * 100 + Mathf.RoundToInt(deckpos.z * 2f) + 100000 == this.toolid)
														{
															toolontarget = true;
														}
													}
												}
												else
                                                {
                                                    // structural is allowed even if not tool active (all, continued)
													if (this.interact.type == 3)
													{
														// Wall targets (type 3) offer removewall, matched
														// through the same midpoint id packing.
														if (actionname == "removewall")
														{
															tooltext = string.Concat(new string[]
															{
																tooltext,
																"Action M",
																tooldata.slot.ToString(),
																": Remove wall",
																(moralepct > 0) ? (" (High morale->Speed bonus:+" + moralepct.ToString() + "%)") : "",
																"\n"
															});
															targetlabel = "Wall";
															slotused[Mathf.Clamp(tooldata.slot, 0, 2)] = true;
														}
														// and is tool active
														if (this.toolaction == actionname)
														{
															Vector3 wallpos = (Vector3Extensions.Round(this.interact.hullhit1) + Vector3Extensions.Round(this.interact.hullhit2)) * 0.5f;
															if (Mathf.RoundToInt(wallpos.x * 2f) * 10000 + Mathf.RoundToInt(wallpos.y * 2f) * 100 + Mathf.RoundToInt(wallpos.z * 2f) + 100000 == this.toolid)
															{
																toolontarget = true;
															}
														}
													}
                                                }
                                            }
                                        }
									}
								}
								if (this.interact.type == 1)
								{
									// For block targets the block's upgradeadjacentprint is
									// appended when present, even if no tool action line was
									// added.
									Data_Block aimedblock = datactrl.blockiddata[this.interact.blocktype];
									if (aimedblock.upgradeadjacentprint != null)
									{
										tooltext = tooltext + aimedblock.upgradeadjacentprint + "\n";
									}
								}
								int shipfaction = ship.shipfaction;
								// The reputation warning is added only when there is text to show,
								// the ship belongs to another faction that is neither 0 nor 5, and
								// the politics entry is above -999.
								if (tooltext.Length > 0 && this.playerfaction != shipfaction && shipfaction != 0 && shipfaction != 5 && gamectrl.univ.politics[this.playerfaction, shipfaction] > -999)
								{
									tooltext = "<color=red>Editing this ship will cause reputation loss!!!!</color>\n" + tooltext;
								}
								// The warning is prepended before the header, so the final order
								// is the header, then the warning, then the action lines.
								if (targetlabel.Length > 0)
								{
									tooltext = "[" + targetlabel + "]\n" + tooltext;
								}
								if (tooltext.Length > 0)
								{
									GUI.Label(new Rect((float)(Screen.width / 2 - 140), Screen.height * 0.71f, 600f, 600f), tooltext, this.guiStyle);
								}
								// The progress bar needs a running action, visible text and a
								// matching target.
								if (this.toolaction.Length > 0 && tooltext.Length > 0 && toolontarget)
								{
									float screenw = (float)Screen.width;
									float screenh = (float)Screen.height;
									GUI.DrawTexture(new Rect(screenw * 0.35f, screenh * 0.69f, screenw * 0.3f, screenh * 0.02f), this.refs.mat.guitool1);
									// The fill starts 0.2% inside the background and can reach
									// 29.6% of the width, leaving an equal inset on each side when
									// full.
									GUI.DrawTexture(new Rect(screenw * 0.352f, screenh * 0.69f, screenw * 0.296f * this.toolstep / this.toolmaxstep, screenh * 0.02f), this.refs.mat.guitool2);
									// The percentage is rounded up: step 3 of 8 is 37.5, shown as
									// 38%.
									GUI.Label(new Rect((float)(Screen.width / 2 - 10), Screen.height * 0.69005f, 600f, 50f), Mathf.CeilToInt(this.toolstep * 100f / this.toolmaxstep).ToString() + "%  " + this.toolaction);
								}
							}
						}
					}
					// Suit oxygen is used when the suit is on, otherwise ship oxygen. Both are
					// compared against maxsuito2 thresholds.
					float oxygenleft = this.suiton ? this.playersuitoxygen : this.playershipoxygen;
					if (netctrl.gamestage > 4)
					{
						// The bands are checked from the top down. With maxsuito2 1000, a value of
						// 400 gives the 50% text, 150 the 20% text, 50 the critical text, and 5
						// the no-oxygen text.
						if (oxygenleft < this.maxsuito2 / 2f)
						{
							if (oxygenleft >= this.maxsuito2 / 5f)
							{
								GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40), 340f, 30f), "Oxygen below 50%.", this.guiStyle);
							}
							else
							{
								if (oxygenleft >= this.maxsuito2 / 10f)
								{
									GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40), 340f, 30f), "Warning, low oxygen! (below 20%)", this.guiStyle);
								}
								else
								{
									if (oxygenleft > 10f)
									{
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40), 340f, 30f), "Oxygen critical (below 5%), taking damage!! ", this.guiStyle);
									}
									else
                                    {
										// In the magboots 9 state the no-oxygen text moves 300 px
										// lower and drops the dying note.
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40 + (this.magboots == 9 ? 300 : 0)), 340f, 30f), "   NO OXYGEN!!!! " + (this.magboots == 9 ? "" : "(You are currently dying)"), this.guiStyle);
									}
								}
							}
						}
						// All thresholds are 20 except food, which is 520. Later words carry a
						// leading space, so health 10 with water 5 gives "Injured Thirsty".
						string ailments = "";
						if (this.playerhealth < 20f)
						{
							ailments += "Injured";
						}
						if (this.playerfood < 520f)
						{
							ailments += " Hungry";
						}
						if (this.playerwater < 20f)
						{
							ailments += " Thirsty";
						}
						if (this.playersleep < 20f)
						{
							ailments += " Tired";
						}
						if (this.playertoilet < 20f)
						{
							ailments += " Constipated";
						}
						if (this.playermorale < 20f)
						{
							ailments += " Frustrated";
						}
						if (ailments.Length > 0)
						{
							GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 + 250), 340f, 30f), ailments);
						}
					}
					if (!this.gamepause && !this.interact.isinteracting && !this.refs.ui.startupoverlay.activeSelf)
					{
						// The jet thruster hint appears only in the magboots 2 state, and only
						// while the startup overlay is inactive.
						if (this.magboots == 2)
						{
							GUI.Label(new Rect((float)(Screen.width / 2 - 150), (float)(Screen.height / 2 + 19), 340f, 30f), "Press G to activate Personal Jet thruster");
						}
					}
					// Seat hints are shown for magboots 5, 6 or 10, when not paused, not
					// interacting and seated on a positive block type.
					if (this.magboots == 5 || this.magboots == 6 || this.magboots == 10)
					{
						if (!this.gamepause)
						{
							if (!this.interact.isinteracting)
							{
								if (this.seatblocktype > 0)
								{
									if (this.seatblocktype == 14)
									{
										// On seat type 14, the magboots 5 state shows only the
										// drive prompt; any other of these states shows the full
										// control list.
										if (this.magboots == 5)
										{
											GUI.Label(new Rect(Screen.width * 0.48f, Screen.height * 0.7f, 50f, 40f), "[Tab]Drive", this.guiStyle);
										}
										else
										{
											GUI.Label(new Rect(0f, Screen.height - 220, 400f, 400f), "[H]Hide drive UI\n[Arrows]Cam pos\n[V]Toggle rot/trans\n[LMB]Fire\n[RMB]Target Select\n[F]Exit\n[MClick]Zoom In\n[1,2,3,4,5]Toggle Weapons\n[X]Target closest enemy\n[W,A,S,D,Q,E,Space,C]Move\n[Ctrl]MFMJ/Cycle Turrets\n[Shift]R. engines/Cycle Turret Types\n[Tab]Stop driving\n[Alt]Change Camera");
										}
									}
									else
                                    {
                                        // bed
										if (this.seatblocktype == 4 && this.drivevehicle != null || this.seatblackscreen)
										{
											// && binds tighter than ||, so the black overlay
											// appears for seat type 4 with a vehicle set, or
											// whenever seatblackscreen is true. Sleep is printed
											// to one decimal place.
											GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), this.refs.mat.sleepingoverlay);
											GUI.Label(new Rect((float)(Screen.width / 2 - 40), (float)(Screen.height / 2 + 20), 400f, 400f), "Dreaming away.... [F] Wake up & exit\n\tResting: " + this.playersleep.ToString("0.0") + "%");
										}
										else
										{
											// Any other seat shows only the exit prompt near the
											// bottom of the screen.
											GUI.Label(new Rect((float)(Screen.width / 2 + 260), Screen.height - 130, 400f, 400f), "[F] Exit");
										}
									}
								}
							}
						}
					}
					// The cockpit HUD needs magboots 6, a cockpit ship and no pause. Speed is
					// shown only with drivecockpit_old set and a speed above 0.01.
					if (!this.gamepause && this.magboots == 6 && this.drivecockpit_ship != null)
					{
						float shipspeed = this.drivecockpit_ship.rb.linearVelocity.magnitude;
						if (this.drivecockpit_old != null && Mathf.Abs(shipspeed) > 0.01f)
						{
							GUI.Label(new Rect(Screen.width * 0.45f, Screen.height * 0.55f, 50f, 40f), Utils.formatspeed(shipspeed), this.guiStyle);
						}
						// Both distances must be positive, which also keeps the gauge divisor
						// nonzero.
						if (this.drivecockpit_ship.disttoground > 0f && this.drivecockpit_ship.disttospace > 0f)
						{
							float screenw = (float)Screen.width;
							float screenh = (float)Screen.height;
							GUI.DrawTexture(new Rect(screenw * 0.75f - screenw * 0.01f, screenh * 0.21f + screenw * 0.006f, screenw * 0.01f, screenh * 0.2f), this.refs.mat.guitool2);
							// The marker's y fraction is 0.41 - 0.2 * ground / (ground + space),
							// so ground 250 and space 750 place it at 0.36 on the bar that spans
							// 0.21 to 0.41.
							GUI.Label(new Rect(screenw * 0.75f, screenh * (0.41f - 0.2f * this.drivecockpit_ship.disttoground / (this.drivecockpit_ship.disttoground + this.drivecockpit_ship.disttospace)), screenw * 0.01f, screenh * 0.2f), "< " + Utils.disttostring(this.drivecockpit_ship.disttoground), this.guiStyle);
							// The label at the top of the bar shows the sum of both distances.
							GUI.Label(new Rect(screenw * 0.75f, screenh * 0.21f, screenw * 0.01f, screenh * 0.2f), "--" + Utils.disttostring(this.drivecockpit_ship.disttospace + this.drivecockpit_ship.disttoground), this.guiStyle);
							GUI.Label(new Rect(screenw * 0.75f, screenh * 0.43f, screenw * 0.01f, screenh * 0.2f), "Orbit  speed:" + this.drivecockpit_ship.orbitspeed.ToString() + " m/s\nOrbit period:" + Utils.formattime(this.drivecockpit_ship.orbittime), this.guiStyle);
						}
						if (this.drivecockpit_ship.incomingmissiles > 0)
						{
							GUI.Label(new Rect(Screen.width * 0.45f, Screen.height * 0.15f, 1000f, 1000f), "Incoming Missiles:" + this.drivecockpit_ship.incomingmissiles.ToString() + "  (" + Utils.disttostring(this.drivecockpit_ship.incomingmissilesdist) + ")", this.guiStylemedium);
						}
						// systemstats[3,11] enables the indicator. Entries 13 to 16 pick the glyph
						// in that priority order, and [3,17] switches to the large style.
						if (this.drivecockpit_ship.systemstats[3, 11] == 1)
						{
							bool largehud = this.drivecockpit_ship.systemstats[3, 17] == 1;
							// The large HUD shifts by (1080 - height) * -0.00006 of the height:
							// -0.0216 at 720 px, 0 at 1080 px, +0.0216 at 1440 px.
							float heightadjust = (1080 - Screen.height) * -0.00006f;
							if (this.drivecockpit_ship.systemstats[3, 13] == 1)
							{
								GUI.Label(new Rect(Screen.width * (largehud ? 0.455f : 0.46f), Screen.height * (largehud ? (0.5f + heightadjust) : 0.53f), 50f, 40f), "/\\", largehud ? this.guiStylelarge : this.guiStyle);
							}
							else
							{
								if (this.drivecockpit_ship.systemstats[3, 14] == 1)
								{
									GUI.Label(new Rect(Screen.width * (largehud ? 0.455f : 0.46f), Screen.height * (largehud ? (0.5f + heightadjust) : 0.53f), 50f, 40f), "\\/", largehud ? this.guiStylelarge : this.guiStyle);
								}
								else
								{
									if (this.drivecockpit_ship.systemstats[3, 15] == 1)
									{
										GUI.Label(new Rect(Screen.width * (largehud ? 0.45f : 0.46f), Screen.height * (largehud ? (0.49f + heightadjust) : 0.53f), 50f, 40f), "\\_/", largehud ? this.guiStylelarge : this.guiStyle);
									}
									else
                                    {
										if (this.drivecockpit_ship.systemstats[3, 16] == 1)
										{
											GUI.Label(new Rect(Screen.width * (largehud ? 0.45f : 0.46f), Screen.height * (largehud ? (0.49f + heightadjust) : 0.53f), 50f, 40f), "|_|", largehud ? this.guiStylelarge : this.guiStyle);
										}
									}
								}
							}
						}
						if (this.showdriveui)
						{
							// Subsystem damage text is shown whenever the drive UI is visible.
							GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.35f, 1000f, 1000f), this.drivecockpit_ship.subsystblockdamagetext, this.guiStyle);
						}
						if (this.drivecockpit_old != null && this.showdriveui)
						{
							StringBuilder ammotext = new StringBuilder();
							// Each ammo line is red when its pressable stat is 0, otherwise lime
							// green when reloaded and orange when not. The counts come from the
							// stored values of gridid 8, 9 and 10.
							ammotext.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 57] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[1] ? "#32CD32" : "orange")) + ">G:" + this.drivecockpit_ship.gridid[8].stored.ToString() + "</color>");
							ammotext.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 67] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[2] ? "#32CD32" : "orange")) + ">RL:" + this.drivecockpit_ship.gridid[9].stored.ToString() + "</color>");
							ammotext.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 77] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[3] ? "#32CD32" : "orange")) + ">R:" + this.drivecockpit_ship.gridid[10].stored.ToString() + "</color>");
							// The last line shows 9999 or 0 depending only on whether gridid[2] is
							// on.
							ammotext.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 87] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[4] ? "#32CD32" : "orange")) + ">PC:" + (this.drivecockpit_ship.gridid[2].on ? "9999" : "0") + "</color>");
							GUI.Label(new Rect(Screen.width * 0.25f, Screen.height * 0.45f, 1000f, 1000f), ammotext.ToString(), this.guiStyle);
						}
					}
					// The build message is shown only while building and only when it is
					// non-empty.
					if (this.isbuilding && this.buildprint != null && this.buildprint.Length > 0)
					{
						GUI.Label(new Rect((float)(Screen.width / 2 - 70), Screen.height * 0.8f, 600f, 600f), this.buildprint, this.guiStyle);
					}
					if (this.showdebug)
					{
						Vec3 univcoord = gamectrl.getunivcoord();
						// The debug column starts 350 px from the right edge. Rows advance 10 px
						// after the first 20 px step, and the rectangle heights do not affect
						// placement.
						int debugx = Screen.width - 350;
						int debugy = 70;
						GUI.Label(new Rect(debugx, debugy, Screen.width, 150f), "----Player-Status----    errors:" + this.canvctrl.errorcount.ToString() + "   warnings:" + this.canvctrl.warncount.ToString());
						debugy += 20;
						GUI.Label(new Rect(debugx, debugy, Screen.width, 170f), "Player: x:" + this.transf.position.x.ToString("0.00") + " y:" + this.transf.position.y.ToString("0.00") + " z:" + this.transf.position.z.ToString("0.00"));
						debugy += 10;
						// Ray details are printed only when something is hit and select is set,
						// but debugy still advances so later rows keep their place.
						if (this.interact.entitytype != 0 && this.select != null)
						{
							GUI.Label(new Rect(debugx, debugy, Screen.width, 180f), string.Concat(new string[]
							{
								"Ray:entity:",
								this.interact.entitytype.ToString(),
								" type:",
								this.interact.type.ToString(),
								" blockid:",
								this.interact.blockid.ToString(),
								" BUTTON:",
								this.interact.buttonid.ToString(),
								" subcomp:",
								this.interact.subcompid.ToString()
							}));
						}
						debugy += 10;
						if (this.interact.entitytype != 0 && this.select != null)
						{
							GUI.Label(new Rect(debugx, debugy, Screen.width, 190f), " hit:" + this.select.name);
						}
						debugy += 10;
						GUI.Label(new Rect(debugx, debugy, Screen.width, 200f), string.Concat(new string[]
						{
							"Seat:",
							this.seatblocktype.ToString(),
							";interacting:",
							this.interact.isinteracting.ToString(),
							";Dwnhdst:",
							this.downhitdist.ToString("0.00"),
							";spd:",
							this.localrb.linearVelocity.magnitude.ToString("0.0")
						}));
						debugy += 10;
						// This reads transf.parent.gameObject, so the player transform is expected
						// to have a parent while debug is shown.
						GUI.Label(new Rect(debugx, debugy, Screen.width, 210f), "Oxygen:" + oxygenleft.ToString() + " Parent:" + this.transf.parent.gameObject.name);
						debugy += 10;
						GUI.Label(new Rect(debugx, debugy, Screen.width, 220f), "Cam x ang:" + this.refs.pl.head.localEulerAngles.x.ToString("0.0") + ";mX" + Input.mousePosition.x.ToString("0.") + ";mY:" + Input.mousePosition.y.ToString("0.") + ";hitdist:" + this.interact.distance.ToString("0.00"));
						debugy += 10;
						GUI.Label(new Rect(debugx, debugy, Screen.width, 220f), "Global x:" + univcoord.x.ToString("0.00") + "  y: " + univcoord.y.ToString("0.00") + " z: " + univcoord.z.ToString("0.00"));
						debugy += 10;
						GUI.Label(new Rect(debugx, debugy, Screen.width, 220f), string.Concat(new string[]
						{
							"miss:",
							gamectrl.missions.Count.ToString(),
							" mrkr:",
							gamectrl.markers.Count.ToString(),
							" anims:",
							gamectrl.animations.Count.ToString(),
							" ships:",
							gamectrl.ships.Count.ToString(),
							" proj:",
							gamectrl.projectiles.Count.ToString(),
							" items:",
							gamectrl.items.Count.ToString(),
							" vehi:",
							gamectrl.vehicles.Count.ToString()
						}));
						debugy += 10;
						GUI.Label(new Rect(debugx, debugy, Screen.width, 220f), "aste:" + gamectrl.asteroids.Count.ToString());
						// Each locked block adds one more row before the memory line.
						foreach (KeyValuePair<string, string> lockedblock in gamectrl.lockedblocks)
						{
							debugy += 10;
							GUI.Label(new Rect(debugx, debugy, 400f, 400f), "LOCKED BLOCK:" + lockedblock.Key + ":" + lockedblock.Value);
						}
						debugy += 10;
						// GetTotalMemory(false) is divided by 1048576 with integer division, so
						// 5.9 MB is shown as 5 MB.
						GUI.Label(new Rect(debugx, debugy, 400f, 400f), "MEMORY: " + (GC.GetTotalMemory(false) / 1048576L).ToString() + " MB, mags:" + this.magboots.ToString());
					}
					if (this.showdebug && netctrl.ismultiplayer)
					{
						// The updates rate is derived as g9 * 10 + 5, so a g9 of 0.5 shows 10. The
						// network stats are drawn 660 px from the right edge.
						GUI.Label(new Rect(Screen.width - 660, 80f, Screen.width, 800f), netctrl.getnetstats() + "\nUpdates/s:" + (datactrl.appsettings.g9 * 10f + 5f).ToString() + " MP:" + netctrl.ismultiplayer.ToString() + " Server:" + netctrl.isserver.ToString());
					}
				}
			}
		}
	}
}
