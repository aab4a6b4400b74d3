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
	private void OnGUI()
	{
		if (netctrl.gamestage >= GameStage.Sandbox)
		{
			if (this.showgui)
			{
				if (!this.gamepause)
				{
					bool cansend = netctrl.cansend;
					if (cansend)
					{
						Vector2Int netwindowsize = netctrl.getnetwindowsize();
						if (netwindowsize.x > -1 && netwindowsize.y > -1)
						{
							GUI.Label(new Rect((float)Screen.width * 0.01f, (float)Screen.height * 0.125f, 1000f, 1000f), "NET QUEUE: ↑" + netwindowsize.x.ToString() + " ↓" + netwindowsize.y.ToString());
						}
					}
					if (this.showdebug && netctrl.ismultiplayer)
					{
						int num = 0;
						GUI.Label(new Rect(300f, 85f, 20f, 20f), "Net msg. counts:", this.guiStyle);
						for (int i = 0; i < netctrl.msgcounts.Length; i++)
						{
							if (netctrl.msgcounts[i] > 0)
							{
								GUI.Label(new Rect(30f, (float)(100 + num * 15), 100f, 20f), i.ToString() + ":" + netctrl.msgcounts[i].ToString(), this.guiStyle);
								num++;
							}
						}
					}
					if (this.showdebug)
					{
						foreach (Active_Marker active_Marker in gamectrl.markers.Values)
						{
							if (active_Marker.name.Length < 1 && active_Marker.image.Length < 1)
							{
								Vector3 vector = this.refs.pl.camera2.WorldToScreenPoint(active_Marker.transf.position);
								if (vector.z > 0f)
								{
									GUI.Label(new Rect(vector.x - 4f, (float)Screen.height - vector.y - 4f, 30f, 30f), "+");
								}
							}
						}
					}
					if (this.showdebug)
					{
						foreach (IVehicle vehicle in gamectrl.vehicles.Values)
						{
							Vector3 vector2 = this.refs.pl.camera2.WorldToScreenPoint(vehicle.transf.position);
							if (vector2.z > 0f)
							{
								GUI.Label(new Rect(vector2.x - 4f, (float)Screen.height - vector2.y - 4f, 30f, 30f), "o-o");
							}
						}
					}
					if (!this.interact.isinteracting)
					{
						bool cansend2 = netctrl.cansend;
						if (cansend2)
						{
							if (!this.hideplayernames)
							{
								using (IEnumerator<NETWORK_Control.MPPlayer> enumerator3 = ((IEnumerable<NETWORK_Control.MPPlayer>)netctrl.mpplayers).GetEnumerator())
								{
									while (enumerator3.MoveNext())
									{
										NETWORK_Control.MPPlayer p = enumerator3.Current;
										bool inuse = p.inuse;
										if (inuse)
										{
											Vector3 vector3 = p.head.position - this.transf.position;
											float mag = vector3.magnitude;
											if (this.showdebug || !this.shownamesonproximityonly || mag <= 10000f)
											{
												Vector3 vector4 = this.refs.pl.camera2.WorldToScreenPoint(p.head.position);
												if (vector4.z > 0f)
												{
													GUI.Label(new Rect(vector4.x - 11f, (float)Screen.height - vector4.y - 10f, 100f, 100f), p.name);
												}
											}
										}
									}
								}
							}
						}
					}
					if (!this.interact.isinteracting)
					{
						using (List<GAME_Control.HighlightedMissionGo>.Enumerator enumerator4 = gamectrl.missionhighlatego.GetEnumerator())
						{
							while (enumerator4.MoveNext())
							{
								GAME_Control.HighlightedMissionGo mgo = enumerator4.Current;
								if (mgo.tr != null)
								{
									Vector3 vector5 = this.refs.pl.camera2.WorldToScreenPoint(mgo.tr.position);
									if (vector5.z > 0f)
									{
										GUI.Label(new Rect(vector5.x + 90f, (float)Screen.height - vector5.y - 33f, 600f, 600f), "<size=50><color=white>" + mgo.text + "</color></size>");
									}
									if (vector5.z > 0f)
									{
										GUI.DrawTexture(new Rect(vector5.x - 40f, (float)Screen.height - vector5.y - 40f, 126f, 126f), this.refs.mat.highlightimg);
									}
								}
							}
						}
					}
					if (this.showdebug || (this.magboots == 6 && this.drivecockpit_ship != null))
					{
						float num2 = 0f;
						int num3 = -1;
						Vector3 position = this.transf.position;
						if (this.showdebug)
						{
							num2 = 100000f;
						}
						else
						{
							num2 = this.drivecockpit_ship.sensorrange;
                            num3 = this.drivecockpit_ship.targettype == 18 ? this.drivecockpit_ship.targetid : -1;
						}
						if (num2 > 10f)
						{
							foreach (Active_Asteroid active_Asteroid in gamectrl.asteroids.Values)
							{
								Vector3 position2 = active_Asteroid.obj.transform.position;
								Vector3 vector6 = position - position2;
								float mag2 = vector6.magnitude;
								if (!(mag2 > num2))
								{
									Vector3 vector7 = this.refs.pl.camera2.WorldToScreenPoint(position2);
									if (vector7.z > 0f)
									{
										GUI.Label(new Rect(vector7.x - 11f, (float)Screen.height - vector7.y - 10f, 190f, 190f), " O    " + active_Asteroid.mainresource + "\n\t" + Utils.disttostring(mag2) + ((num3 == active_Asteroid.id) ? ("\n\n\n" + active_Asteroid.resname) : ""));
									}
								}
							}
						}
					}
					SHIP_Control ship;
					if (!this.interact.isinteracting && this.dockedidship > -1 && gamectrl.ships.ContainsKey(this.dockedidship))
					{
						ship = gamectrl.ships[this.dockedidship];
						foreach (int key in datactrl.automatonblocks)
						{
							foreach (KeyValuePair<int, IComp> keyValuePair in ship.scripts[key])
							{
								Transform cubetr = ship.cubes[keyValuePair.Key].cubetr;
								Vector3 position3 = cubetr.position + cubetr.up * 1.2f;
								Vector3 vector8 = this.refs.pl.camera2.WorldToScreenPoint(position3);
								if (vector8.z > 0f && vector8.z > 0f)
								{
									GUI.Label(new Rect(vector8.x - 11f, (float)Screen.height - vector8.y - 10f, 100f, 100f), "AX-" + keyValuePair.Key.ToString(), this.guiStylemedium);
								}
							}
						}
					}
					// item slot 1 == toolbelt
					if (!this.interact.isinteracting && this.dockedidship > -1 && gamectrl.ships.ContainsKey(this.dockedidship) && this.magboots != 6 && this.magboots != 11 && this.inv[1][this.beltselect].type > 0  && datactrl.itemiddata[this.inv[1][this.beltselect].type].type == "tool")
					{
						ship = gamectrl.ships[this.dockedidship];
						foreach (Run_Comp run_Comp in ship.cubes)
						{
							if (run_Comp.inuse && (run_Comp.isdamaged || run_Comp.isdamagedred))
							{
								Vector3 position4 = run_Comp.cube.transform.position;
								Vector3 vector9 = this.refs.pl.camera2.WorldToScreenPoint(position4);
								if (vector9.z > 0f)
								{
									Vector3 vector10 = this.transf.position - position4;
									float num4 = Mathf.Clamp(vector10.sqrMagnitude, 4f, 64f);
									float num5 = 20f + (64f - num4) * 1.5f;
									GUI.DrawTexture(new Rect(vector9.x - num5 * 0.5f, (float)Screen.height - vector9.y - num5 * 0.5f, num5, num5), run_Comp.isdamagedred ? this.refs.mat.repairiconred : run_Comp.isdamageyellow ? this.refs.mat.repairiconyellow : this.refs.mat.repairicon);
								}
							}
						}
                        // add breaches (all)
                        foreach (BreachData breachData in ship.breaches_list)
                        {
							Vector3 breachpos = breachData.node.pos;
							Vector3 breachpos_ = this.refs.pl.camera2.WorldToScreenPoint(breachpos);
							if (breachpos_.z > 0f)
							{
								Vector3 vector10 = this.transf.position - breachpos;
								float num4 = Mathf.Clamp(vector10.sqrMagnitude, 4f, 64f);
								float num5 = 10f + (64f - num4) * 0.7f;
								GUI.DrawTexture(new Rect(breachpos_.x - num5 * 0.5f, (float)Screen.height - breachpos_.y - num5 * 0.5f, num5, num5), breachData.damage > 300 ? this.refs.mat.breachiconred : breachData.damage > 50 ? this.refs.mat.breachiconyellow : this.refs.mat.breachicon);
							}
						}
					}
					if (this.interact.crosshair == "c_plant")
					{
						int type = this.inv[1][this.beltselect].type;
						if (type > 0)
						{
							Data_Item data_Item = datactrl.itemiddata[type];
							string seeddata = data_Item.seeddata;
							if (seeddata != null && seeddata.Length > 0)
							{
								string[] array = seeddata.Split(';', StringSplitOptions.None);
								if (array.Length > 3)
								{
									string[] array2 = array[3].Split(',', StringSplitOptions.None);
									for (int j = 0; j < array2.Length; j += 2)
									{
										Data_Item data_Item2 = datactrl.itemdata[array2[j]];
										int num6 = int.Parse(array2[j + 1]);
										int num7 = this.itemcount[data_Item2.index] + (this.accesstoshipinventory ? this.shipitemcount[data_Item2.index] : 0);
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 + 250 + j * 10), 340f, 30f), "<color=" + ((num7 < num6) ? "red" : "white") + ">" + data_Item2.name + " " + num7.ToString() + "/" + num6.ToString() + "</color>", this.guiStyle);
									}
								}
							}
						}
					}
					if (this.interact.entitytype == 1 && this.interact.blocktype > 0)
					{
						if (datactrl.blockiddata[this.interact.blocktype].growcount > 0)
						{
							ship = gamectrl.ships[this.interact.entityid];
							if (ship.storegrow1.ContainsKey(this.interact.blockid))
							{
								List<GrowData> list = ship.storegrow1[this.interact.blockid];
								if (list.Count > 0)
								{
									if (list[0] != null && list[0].itemtype > 0 && list[0].time > 1)
									{
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 + 40), 340f, 100f), datactrl.itemiddata[list[0].itemtype].name + "\nGrow in " + Utils.formattime(list[0].time), this.guiStyle);
									}
								}
							}
						}
					}
					if (this.interact.entitytype == 1)
					{
						if (!this.interact.isinteracting && this.magboots != 6 && this.magboots != 11 && this.inv[1][this.beltselect].type > 0)
						{
							Data_Item data_Item3 = datactrl.itemiddata[this.inv[1][this.beltselect].type];
							if (data_Item3.type == "tool" && data_Item3.tools != null && data_Item3.tools.Length != 0 && gamectrl.ships.ContainsKey(this.interact.entityid))
							{
								ship = gamectrl.ships[this.interact.entityid];
								bool shipisplayerfaction = ship.shipfaction == this.playerfaction;
								if (this.interact.type == 5 && ship.planneddesign != null && ship.planneddesign.Length > 2)
								{
									if (!ship.isinside_localpos(this.interact.hullhit2) && ship.isinsideplanned_localpos(this.interact.hullhit2))
									{
										GUI.Label(new Rect((float)(Screen.width / 2), (float)Screen.height * 0.4205f, 600f, 50f), "<color=green>+</color>", this.guiStylelarge);
									}
									else
									{
										if (ship.isinside_localpos(this.interact.hullhit1) && !ship.isinsideplanned_localpos(this.interact.hullhit1))
										{
											GUI.Label(new Rect((float)(Screen.width / 2), (float)Screen.height * 0.4205f, 600f, 50f), "<color=red>-</color>", this.guiStylelarge);
										}
									}
								}
								string text = "";
								string text2 = "";
								bool flag46 = false;
								bool[] array3 = new bool[3];
								for (int k = 0; k < data_Item3.tools.Length; k++)
								{
									Data_Item_Tool data_Item_Tool = data_Item3.tools[k];
									if (!(this.interact.distance > data_Item_Tool.range || array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)]))
									{
										string text3 = data_Item_Tool.action;
										int num8 = (this.playermorale > 95f) ? 100 : ((this.playermorale > 90f) ? 50 : 0);
										if (text3 == "dismantle" && ship.shipfaction == this.playerfaction)
										{
											text3 = "disassemble";
										}
										if (this.interact.type == 10)
										{
                                            // breach with block
											if (text3 == "fixbreach" && ship.breaches.ContainsKey(this.interact.blockid))
											{
												BreachData breachData = ship.breaches[this.interact.blockid];
												string text4 = "Fix breach M";
												int num9 = data_Item_Tool.slot;
												text = string.Concat(new string[]
												{
													text,
													text4,
													num9.ToString(),
													" Damage:",
													breachData.damage.ToString(),
													(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
													"\n"
												});
											}
											if (this.toolaction == text3 && this.interact.blockid == this.toolid)
											{
												flag46 = true;
											}
										}
										if (this.interact.type == 1)
										{
											Run_Comp run_Comp2 = ship.cubes[this.interact.blockid];
											Data_Block data_Block = datactrl.blockiddata[run_Comp2.type];
											text2 = data_Block.name;
											if (text3 == "pickup")
											{
												if (shipisplayerfaction && data_Block.pickupitem != null && datactrl.itemdata.ContainsKey(data_Block.pickupitem))
												{
													text = string.Concat(new string[]
													{
														text,
														"Action M",
														data_Item_Tool.slot.ToString(),
														": Pickup ",
														data_Block.name,
														(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
														"\n"
													});
													array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
												}
											}
											else
                                            {
												if (text3 == "repair")
												{
													if (run_Comp2.hp < data_Block.maxhp && !data_Block.isbreach)
													{
														text = string.Concat(new string[]
														{
															text,
															"Action M",
															data_Item_Tool.slot.ToString(),
															": Repair, HP:",
															Mathf.CeilToInt((float)run_Comp2.hp * 100f / (float)data_Block.maxhp).ToString(),
															"%",
															(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
															"\n"
														});
														array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
													}
												}
												else
												{
													if (text3 == "fixbreach")
													{
														bool isbreach = data_Block.isbreach;
														if (isbreach)
														{
															Ingredient[] ingred = datactrl.recipedata["fixbreachblock"].ingred;
															string text5 = "";
															foreach (Ingredient ingredient in ingred)
															{
																int num10 = this.itemcount[ingredient.type] + (this.accesstoshipinventory ? this.shipitemcount[ingredient.type] : 0);
																text5 = string.Concat(new string[]
																{
																	text5,
																	"<color=",
																	(num10 >= ingredient.count) ? "green" : "red",
																	">",
																	num10.ToString(),
																	"/",
																	ingredient.count.ToString(),
																	" ",
																	datactrl.itemiddata[ingredient.type].name,
																	"</color>   "
																});
															}
															text = string.Concat(new string[]
															{
																text,
																"Action M",
																data_Item_Tool.slot.ToString(),
																": Fix hull breach.  ",
																text5,
																(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
																"\n"
															});
															array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
														}
													}
													else
													{
														if (text3 == "adddeck")
														{
															if (data_Block.index == 175)
															{
																Ingredient[] ingred2 = datactrl.recipedata["adddeck"].ingred;
																string text6 = "";
																foreach (Ingredient ingredient2 in ingred2)
																{
																	int num11 = this.itemcount[ingredient2.type] + (this.accesstoshipinventory ? this.shipitemcount[ingredient2.type] : 0);
																	text6 = string.Concat(new string[]
																	{
																		text6,
																		"<color=",
																		(num11 >= ingredient2.count) ? "green" : "red",
																		">",
																		num11.ToString(),
																		"/",
																		ingredient2.count.ToString(),
																		" ",
																		datactrl.itemiddata[ingredient2.type].name,
																		"</color>   "
																	});
																}
																text = string.Concat(new string[]
																{
																	text,
																	"Action M",
																	data_Item_Tool.slot.ToString(),
																	": Add deck.  ",
																	text6,
																	(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
																	"\n"
																});
																array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
															}
														}
														else
														{
															if (text3.StartsWith("move"))
															{
																text = string.Concat(new string[]
																{
																	text,
																	"Action M",
																	data_Item_Tool.slot.ToString(),
																	": Move (",
																	text3,
																	") block ",
																	data_Block.name,
																	(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
																	"\n"
																});
																array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
															}
															else
															{
																if (text3.StartsWith("rotate"))
																{
																	text = string.Concat(new string[]
																	{
																		text,
																		"Action M",
																		data_Item_Tool.slot.ToString(),
																		": Rotate (",
																		text3,
																		") block ",
																		data_Block.name,
																		(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
																		"\n"
																	});
																	array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
																}
																else
																{
																	if (text3 == "upgrade" && run_Comp2.hp == data_Block.maxhp && data_Block.upgraderecipe != null)
																	{
																		Data_Recipe upgraderecipe = data_Block.upgraderecipe;
																		string text7 = "";
																		foreach (Ingredient ingredient3 in upgraderecipe.ingred)
																		{
																			int num12 = this.itemcount[ingredient3.type] + (this.accesstoshipinventory ? this.shipitemcount[ingredient3.type] : 0);
																			text7 = string.Concat(new string[]
																			{
																				text7,
																				"\n\t<color=",
																				(num12 >= ingredient3.count) ? "green" : "red",
																				">",
																				num12.ToString(),
																				"/",
																				ingredient3.count.ToString(),
																				" ",
																				datactrl.itemiddata[ingredient3.type].name,
																				"</color> "
																			});
																		}
																		text = string.Concat(new string[]
																		{
																			text,
																			"Action M",
																			data_Item_Tool.slot.ToString(),
																			": Upgrade to ",
																			datactrl.blockdata[upgraderecipe.output].name,
																			": ",
																			text7,
																			(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
																			"\n"
																		});
																		array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
																	}
																}
															}
														}
													}
												}
											}
											if (text3 == "destroy")
											{
												text = string.Concat(new string[]
												{
													text,
													"Action M",
													data_Item_Tool.slot.ToString(),
													": Destroy ",
													data_Block.name,
													(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
													"\n"
												});
												array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
											}
											else
                                            {
                                                if (text3 == "dismantle" || text3 == "disassemble")
                                                {
                                                    if (data_Block.identifier != "turret" && !data_Block.isbreach && data_Block.index != 175 && !data_Block.persistentalien)
                                                    {
                                                        bool isplayerfaction = ship.shipfaction == this.playerfaction;
                                                        string text8 = "";
                                                        Data_Recipe data_Recipe = isplayerfaction ? data_Block.disassemblerecipe : data_Block.dismantlerecipe;
                                                        if (data_Recipe != null)
                                                        {
                                                            Ingredient[] ingred3 = data_Recipe.ingred;
                                                            foreach (Ingredient ingredient4 in ingred3)
                                                            {
                                                                text8 = text8 + ingredient4.count.ToString() + "*" + datactrl.itemiddata[ingredient4.type].name + "  ";
                                                            }
                                                        }
                                                        text = string.Concat(new string[]
                                                        {
                                                        text,
                                                        "Action M",
                                                        data_Item_Tool.slot.ToString(),
                                                        ": ",
                                                        isplayerfaction ? "Disassemble" : "Dismantle",
                                                        " ",
                                                        data_Block.name,
                                                        ":     ",
                                                        text8,
                                                        (num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
                                                        "\n"
                                                        });
                                                        array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
                                                    }
                                                }
                                            }
                                            // and is tool active (after)
											if (this.toolaction == text3 && run_Comp2.index == this.toolid)
											{
												flag46 = true;
											}
										}
										else
                                        {
                                            // structural is allowed even if not tool active (all)
											if (this.interact.type == 5)
											{
												// addhull and removehull is for all, not just actively tool
												if (text3 == "addhull")
												{
													int num13 = datactrl.itemdata["patchplates"].index;
													int num14 = this.itemcount[num13] + (this.accesstoshipinventory ? this.shipitemcount[num13] : 0);
													text2 = "Hull";
													text = string.Concat(new string[]
													{
														text,
														"Action M",
														data_Item_Tool.slot.ToString(),
														": Extend hull  <color=",
														(num14 > 5) ? "blue>" : "red>",
														num14.ToString(),
														"/6 Patchplates</color>",
														(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
														"\n"
													});
													array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
												}
												if (text3 == "removehull")
												{
													text = string.Concat(new string[]
													{
														text,
														"Action M",
														data_Item_Tool.slot.ToString(),
														": Remove hull",
														(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
														"\n"
													});
													text2 = "Hull";
													array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
												}
												// and is tool active
												if (this.toolaction == text3)
												{
													Vector3 vector11 = text3 == "addhull" ? Vector3Extensions.Round(this.interact.hullhit2) :
														text3 == "removehull" ? Vector3Extensions.Round(this.interact.hullhit1) :
                                                        (Vector3Extensions.Round(this.interact.hullhit1) + Vector3Extensions.Round(this.interact.hullhit2)) * 0.5f;
													if (Mathf.RoundToInt(vector11.x * 2f) * 10000 + Mathf.RoundToInt(vector11.y * 2f) * 100 + Mathf.RoundToInt(vector11.z * 2f) + 100000 == this.toolid)
													{
														flag46 = true;
													}
												}
												if (text3 == "breach")
												{
													text = string.Concat(new string[]
													{
														text,
														"Action M",
														data_Item_Tool.slot.ToString(),
														": Breach hull",
														(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
														"\n"
													});
													text2 = "Hull";
													array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
												}
											}
											else
                                            {
                                                // structural is allowed even if not tool active (all, continued)
												if (this.interact.type == 4)
												{
													if (text3 == "removedeck")
													{
														text = string.Concat(new string[]
														{
															text,
															"Action M",
															data_Item_Tool.slot.ToString(),
															": Remove Deck",
															(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
															"\n"
														});
														text2 = "Deck";
														array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
													}
													// and is tool active
													if (this.toolaction == text3)
													{
														Vector3 vector12 = (Vector3Extensions.Round(this.interact.hullhit1) + Vector3Extensions.Round(this.interact.hullhit2)) * 0.5f;
														if (Mathf.RoundToInt(vector12.x * 2f) * 10000 + Mathf.RoundToInt(vector12.y * 2f) * 100 + Mathf.RoundToInt(vector12.z * 2f) + 100000 == this.toolid)
														{
															flag46 = true;
														}
													}
												}
												else
                                                {
                                                    // structural is allowed even if not tool active (all, continued)
													if (this.interact.type == 3)
													{
														if (text3 == "removewall")
														{
															text = string.Concat(new string[]
															{
																text,
																"Action M",
																data_Item_Tool.slot.ToString(),
																": Remove wall",
																(num8 > 0) ? (" (High morale->Speed bonus:+" + num8.ToString() + "%)") : "",
																"\n"
															});
															text2 = "Wall";
															array3[Mathf.Clamp(data_Item_Tool.slot, 0, 2)] = true;
														}
														// and is tool active
														if (this.toolaction == text3)
														{
															Vector3 vector13 = (Vector3Extensions.Round(this.interact.hullhit1) + Vector3Extensions.Round(this.interact.hullhit2)) * 0.5f;
															if (Mathf.RoundToInt(vector13.x * 2f) * 10000 + Mathf.RoundToInt(vector13.y * 2f) * 100 + Mathf.RoundToInt(vector13.z * 2f) + 100000 == this.toolid)
															{
																flag46 = true;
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
									Data_Block data_Block2 = datactrl.blockiddata[this.interact.blocktype];
									if (data_Block2.upgradeadjacentprint != null)
									{
										text = text + data_Block2.upgradeadjacentprint + "\n";
									}
								}
								int shipfaction = ship.shipfaction;
								if (text.Length > 0 && this.playerfaction != shipfaction && shipfaction != 0 && shipfaction != 5 && gamectrl.univ.politics[this.playerfaction, shipfaction] > -999)
								{
									text = "<color=red>Editing this ship will cause reputation loss!!!!</color>\n" + text;
								}
								if (text2.Length > 0)
								{
									text = "[" + text2 + "]\n" + text;
								}
								if (text.Length > 0)
								{
									GUI.Label(new Rect((float)(Screen.width / 2 - 140), (float)Screen.height * 0.71f, 600f, 600f), text, this.guiStyle);
								}
								if (this.toolaction.Length > 0 && text.Length > 0 && flag46)
								{
									float num15 = (float)Screen.width;
									float num16 = (float)Screen.height;
									GUI.DrawTexture(new Rect(num15 * 0.35f, num16 * 0.69f, num15 * 0.3f, num16 * 0.02f), this.refs.mat.guitool1);
									GUI.DrawTexture(new Rect(num15 * 0.352f, num16 * 0.69f, num15 * 0.296f * this.toolstep / this.toolmaxstep, num16 * 0.02f), this.refs.mat.guitool2);
									GUI.Label(new Rect((float)(Screen.width / 2 - 10), (float)Screen.height * 0.69005f, 600f, 50f), Mathf.CeilToInt(this.toolstep * 100f / this.toolmaxstep).ToString() + "%  " + this.toolaction);
								}
							}
						}
					}
					float num17 = this.suiton ? this.playersuitoxygen : this.playershipoxygen;
					if (netctrl.gamestage > 4)
					{
						if (num17 < this.maxsuito2 / 2f)
						{
							if (num17 >= this.maxsuito2 / 5f)
							{
								GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40), 340f, 30f), "Oxygen below 50%.", this.guiStyle);
							}
							else
							{
								if (num17 >= this.maxsuito2 / 10f)
								{
									GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40), 340f, 30f), "Warning, low oxygen! (below 20%)", this.guiStyle);
								}
								else
								{
									if (num17 > 10f)
									{
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40), 340f, 30f), "Oxygen critical (below 5%), taking damage!! ", this.guiStyle);
									}
									else
                                    {
										GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 - 40 + (this.magboots == 9 ? 300 : 0)), 340f, 30f), "   NO OXYGEN!!!! " + (this.magboots == 9 ? "" : "(You are currently dying)"), this.guiStyle);
									}
								}
							}
						}
						string text9 = "";
						if (this.playerhealth < 20f)
						{
							text9 += "Injured";
						}
						if (this.playerfood < 520f)
						{
							text9 += " Hungry";
						}
						if (this.playerwater < 20f)
						{
							text9 += " Thirsty";
						}
						if (this.playersleep < 20f)
						{
							text9 += " Tired";
						}
						if (this.playertoilet < 20f)
						{
							text9 += " Constipated";
						}
						if (this.playermorale < 20f)
						{
							text9 += " Frustrated";
						}
						if (text9.Length > 0)
						{
							GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)(Screen.height / 2 + 250), 340f, 30f), text9);
						}
					}
					if (!this.gamepause && !this.interact.isinteracting && !this.refs.ui.startupoverlay.activeSelf)
					{
						if (this.magboots == 2)
						{
							GUI.Label(new Rect((float)(Screen.width / 2 - 150), (float)(Screen.height / 2 + 19), 340f, 30f), "Press G to activate Personal Jet thruster");
						}
					}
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
										if (this.magboots == 5)
										{
											GUI.Label(new Rect((float)Screen.width * 0.48f, (float)Screen.height * 0.7f, 50f, 40f), "[Tab]Drive", this.guiStyle);
										}
										else
										{
											GUI.Label(new Rect(0f, (float)(Screen.height - 220), 400f, 400f), "[H]Hide drive UI\n[Arrows]Cam pos\n[V]Toggle rot/trans\n[LMB]Fire\n[RMB]Target Select\n[F]Exit\n[MClick]Zoom In\n[1,2,3,4,5]Toggle Weapons\n[X]Target closest enemy\n[W,A,S,D,Q,E,Space,C]Move\n[Ctrl]MFMJ/Cycle Turrets\n[Shift]R. engines/Cycle Turret Types\n[Tab]Stop driving\n[Alt]Change Camera");
										}
									}
									else
                                    {
                                        // bed
										if (this.seatblocktype == 4 && this.drivevehicle != null || this.seatblackscreen)
										{
											GUI.DrawTexture(new Rect(0f, 0f, (float)Screen.width, (float)Screen.height), this.refs.mat.sleepingoverlay);
											GUI.Label(new Rect((float)(Screen.width / 2 - 40), (float)(Screen.height / 2 + 20), 400f, 400f), "Dreaming away.... [F] Wake up & exit\n\tResting: " + this.playersleep.ToString("0.0") + "%");
										}
										else
										{
											GUI.Label(new Rect((float)(Screen.width / 2 + 260), (float)(Screen.height - 130), 400f, 400f), "[F] Exit");
										}
									}
								}
							}
						}
					}
					if (!this.gamepause && this.magboots == 6 && this.drivecockpit_ship != null)
					{
						float magnitude = this.drivecockpit_ship.rb.linearVelocity.magnitude;
						if (this.drivecockpit_old != null && Mathf.Abs(magnitude) > 0.01f)
						{
							GUI.Label(new Rect((float)Screen.width * 0.45f, (float)Screen.height * 0.55f, 50f, 40f), Utils.formatspeed(magnitude), this.guiStyle);
						}
						if (this.drivecockpit_ship.disttoground > 0f && this.drivecockpit_ship.disttospace > 0f)
						{
							float num18 = (float)Screen.width;
							float num19 = (float)Screen.height;
							GUI.DrawTexture(new Rect(num18 * 0.75f - num18 * 0.01f, num19 * 0.21f + num18 * 0.006f, num18 * 0.01f, num19 * 0.2f), this.refs.mat.guitool2);
							GUI.Label(new Rect(num18 * 0.75f, num19 * (0.41f - 0.2f * this.drivecockpit_ship.disttoground / (this.drivecockpit_ship.disttoground + this.drivecockpit_ship.disttospace)), num18 * 0.01f, num19 * 0.2f), "< " + Utils.disttostring(this.drivecockpit_ship.disttoground), this.guiStyle);
							GUI.Label(new Rect(num18 * 0.75f, num19 * 0.21f, num18 * 0.01f, num19 * 0.2f), "--" + Utils.disttostring(this.drivecockpit_ship.disttospace + this.drivecockpit_ship.disttoground), this.guiStyle);
							GUI.Label(new Rect(num18 * 0.75f, num19 * 0.43f, num18 * 0.01f, num19 * 0.2f), "Orbit  speed:" + this.drivecockpit_ship.orbitspeed.ToString() + " m/s\nOrbit period:" + Utils.formattime(this.drivecockpit_ship.orbittime), this.guiStyle);
						}
						if (this.drivecockpit_ship.incomingmissiles > 0)
						{
							GUI.Label(new Rect((float)Screen.width * 0.45f, (float)Screen.height * 0.15f, 1000f, 1000f), "Incoming Missiles:" + this.drivecockpit_ship.incomingmissiles.ToString() + "  (" + Utils.disttostring(this.drivecockpit_ship.incomingmissilesdist) + ")", this.guiStylemedium);
						}
						if (this.drivecockpit_ship.systemstats[3, 11] == 1)
						{
							bool flag123 = this.drivecockpit_ship.systemstats[3, 17] == 1;
							float num20 = (float)(1080 - Screen.height) * -0.00006f;
							if (this.drivecockpit_ship.systemstats[3, 13] == 1)
							{
								GUI.Label(new Rect((float)Screen.width * (flag123 ? 0.455f : 0.46f), (float)Screen.height * (flag123 ? (0.5f + num20) : 0.53f), 50f, 40f), "/\\", flag123 ? this.guiStylelarge : this.guiStyle);
							}
							else
							{
								if (this.drivecockpit_ship.systemstats[3, 14] == 1)
								{
									GUI.Label(new Rect((float)Screen.width * (flag123 ? 0.455f : 0.46f), (float)Screen.height * (flag123 ? (0.5f + num20) : 0.53f), 50f, 40f), "\\/", flag123 ? this.guiStylelarge : this.guiStyle);
								}
								else
								{
									if (this.drivecockpit_ship.systemstats[3, 15] == 1)
									{
										GUI.Label(new Rect((float)Screen.width * (flag123 ? 0.45f : 0.46f), (float)Screen.height * (flag123 ? (0.49f + num20) : 0.53f), 50f, 40f), "\\_/", flag123 ? this.guiStylelarge : this.guiStyle);
									}
									else
                                    {
										if (this.drivecockpit_ship.systemstats[3, 16] == 1)
										{
											GUI.Label(new Rect((float)Screen.width * (flag123 ? 0.45f : 0.46f), (float)Screen.height * (flag123 ? (0.49f + num20) : 0.53f), 50f, 40f), "|_|", flag123 ? this.guiStylelarge : this.guiStyle);
										}
									}
								}
							}
						}
						if (this.showdriveui)
						{
							GUI.Label(new Rect((float)Screen.width * 0.1f, (float)Screen.height * 0.35f, 1000f, 1000f), this.drivecockpit_ship.subsystblockdamagetext, this.guiStyle);
						}
						if (this.drivecockpit_old != null && this.showdriveui)
						{
							StringBuilder stringBuilder = new StringBuilder();
							stringBuilder.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 57] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[1] ? "#32CD32" : "orange")) + ">G:" + this.drivecockpit_ship.gridid[8].stored.ToString() + "</color>");
							stringBuilder.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 67] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[2] ? "#32CD32" : "orange")) + ">RL:" + this.drivecockpit_ship.gridid[9].stored.ToString() + "</color>");
							stringBuilder.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 77] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[3] ? "#32CD32" : "orange")) + ">R:" + this.drivecockpit_ship.gridid[10].stored.ToString() + "</color>");
							stringBuilder.Append("\n<color=" + ((this.drivecockpit_ship.systemstatspressable[2, 87] == 0) ? "red" : (this.drivecockpit_ship.weaponreloaded[4] ? "#32CD32" : "orange")) + ">PC:" + (this.drivecockpit_ship.gridid[2].on ? "9999" : "0") + "</color>");
							GUI.Label(new Rect((float)Screen.width * 0.25f, (float)Screen.height * 0.45f, 1000f, 1000f), stringBuilder.ToString(), this.guiStyle);
						}
					}
					if (this.isbuilding && this.buildprint != null && this.buildprint.Length > 0)
					{
						GUI.Label(new Rect((float)(Screen.width / 2 - 70), (float)Screen.height * 0.8f, 600f, 600f), this.buildprint, this.guiStyle);
					}
					if (this.showdebug)
					{
						Vec3 univcoord = gamectrl.getunivcoord();
						int num21 = Screen.width - 350;
						int num22 = 70;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 150f), "----Player-Status----    errors:" + this.canvctrl.errorcount.ToString() + "   warnings:" + this.canvctrl.warncount.ToString());
						num22 += 20;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 170f), "Player: x:" + this.transf.position.x.ToString("0.00") + " y:" + this.transf.position.y.ToString("0.00") + " z:" + this.transf.position.z.ToString("0.00"));
						num22 += 10;
						if (this.interact.entitytype != 0 && this.select != null)
						{
							GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 180f), string.Concat(new string[]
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
						num22 += 10;
						if (this.interact.entitytype != 0 && this.select != null)
						{
							GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 190f), " hit:" + this.select.name);
						}
						num22 += 10;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 200f), string.Concat(new string[]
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
						num22 += 10;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 210f), "Oxygen:" + num17.ToString() + " Parent:" + this.transf.parent.gameObject.name);
						num22 += 10;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 220f), "Cam x ang:" + this.refs.pl.head.localEulerAngles.x.ToString("0.0") + ";mX" + Input.mousePosition.x.ToString("0.") + ";mY:" + Input.mousePosition.y.ToString("0.") + ";hitdist:" + this.interact.distance.ToString("0.00"));
						num22 += 10;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 220f), "Global x:" + univcoord.x.ToString("0.00") + "  y: " + univcoord.y.ToString("0.00") + " z: " + univcoord.z.ToString("0.00"));
						num22 += 10;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 220f), string.Concat(new string[]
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
						num22 += 10;
						GUI.Label(new Rect((float)num21, (float)num22, (float)Screen.width, 220f), "aste:" + gamectrl.asteroids.Count.ToString());
						foreach (KeyValuePair<string, string> keyValuePair2 in gamectrl.lockedblocks)
						{
							num22 += 10;
							GUI.Label(new Rect((float)num21, (float)num22, 400f, 400f), "LOCKED BLOCK:" + keyValuePair2.Key + ":" + keyValuePair2.Value);
						}
						num22 += 10;
						GUI.Label(new Rect((float)num21, (float)num22, 400f, 400f), "MEMORY: " + (GC.GetTotalMemory(false) / 1048576L).ToString() + " MB, mags:" + this.magboots.ToString());
					}
					if (this.showdebug && netctrl.ismultiplayer)
					{
						GUI.Label(new Rect((float)(Screen.width - 660), 80f, (float)Screen.width, 800f), netctrl.getnetstats() + "\nUpdates/s:" + (datactrl.appsettings.g9 * 10f + 5f).ToString() + " MP:" + netctrl.ismultiplayer.ToString() + " Server:" + netctrl.isserver.ToString());
					}
				}
			}
		}
	}
}
