/*
 * Builds and runs one dungeon floor on Rotorz tile systems. It picks a theme from the floor
 * number, then either generates a Karcero grid map or reuses the one held in GameData. It paints
 * floor and wall tiles, builds an inner mesh along wall edges, spawns gates, obstacles, chests,
 * buffs and monsters (or one boss on floors numbered 10000 or more), and places the player.
 * Spawned objects sit in one dictionary under their Id and are looked up by row*10000+column, the
 * same encoding LastPos uses. Events subscribed in Start drive floor changes, the minimap,
 * removal, exit and teleports. Step moves the player and marks occupied target cells Broken, so a
 * rebuild from the same Map does not respawn them.
 */
using Karcero.Engine;
using Karcero.Engine.Helpers;
using Karcero.Engine.Models;
using Matcha.Unity;
using Rotorz.Tile;
using torveNia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Sydavo.Role;
using ObjectType = Karcero.Engine.Models.TerrainType;

namespace Sydavo.Game
{

	/// <summary>
	/// Component driven by Unity's Start, Update and OnDestroy messages. It owns the tile systems,
	/// the spawned objects and the player's tile for the current floor.
	/// </summary>
	public class LevelGenerator : BaseMono
	{
		/// <summary>
		/// The map is stored in GameData rather than here, so it outlives this component. Setting
		/// it to null is what makes the next generation build a fresh layout instead of repainting
		/// the stored one.
		/// </summary>
		public Map<Cell> Map
		{
			get { return GameData.Instance().Map; }
			set { GameData.Instance().Map = value; }
		}
		/// <summary>
		/// Playfield tile system, found under the TileMap child in BuildLevel; generation paints it
		/// and CheckInput maps clicks onto it.
		/// </summary>
		TileSystem map;
		/// <summary>
		/// Minimap tile system under Camera/MiniMap; null until BuildLevel finds it, and
		/// RefreshMinimaps returns early while it is.
		/// </summary>
		TileSystem mini;
		/// <summary>
		/// Player controller. It stays null until the role prefab's load callback in BuildLevel
		/// assigns it, and CheckInput ignores clicks until then.
		/// </summary>
		public RoleController Main { get; set; }
		DungeonGenerator<Cell> mGenerator;
		DungeonConfigurationGenerator<Cell> mBuilder;
		/// <summary>
		/// Brush database on this object, fetched during generation; RefreshMinimaps also reads it,
		/// so the minimap can only be drawn after a generation has run.
		/// </summary>
		RuntimeBrushDatabase mBrushes;
		/// <summary>
		/// Minimap scale: one map cell spans MSize units there, and every minimap marker sits at
		/// its cell centre multiplied by this value.
		/// </summary>
		float MSize = 0.3f;
		/// <summary>
		/// Player tile, with row growing downward; its world position is (0.5 + column, -0.5 -
		/// row), the centre of the cell.
		/// </summary>
		public TileIndex Pos;
		FollowRole m_camera;
		/// <summary>
		/// Number of cells the camera size is computed to show across the screen width.
		/// </summary>
		public int           HCount = 20;
		/// <summary>
		/// Removes every handler added in Start, with matching event names and argument types, so a
		/// destroyed level stops receiving events.
		/// </summary>
		void OnDestroy()
		{
			EventKit.Unsubscribe<int>("del object", e_OnDel);
			EventKit.Unsubscribe<int>("minimap", OnMinimap);
			EventKit.Unsubscribe("next level", OnNextLevel);
			EventKit.Unsubscribe<int>("hero exit", OnExit);
			EventKit.Unsubscribe<RoleBattle>("Fixed_Transfer",OnHandleOpenFixedTransfer);
			EventKit.Unsubscribe("Fixed_Transfer_Close", OnHandleCloseFixedTransfer);
			EventKit.Unsubscribe("Random_Transfer",OnHandleRandomTransfer);
		}

		/// <summary>
		/// Ends teleport mode. CheckInput broadcasts the close event after a successful teleport,
		/// so the mode also ends through this handler.
		/// </summary>
		void OnHandleCloseFixedTransfer()
		{
			is_transfer = false;
		}

		/// <summary>
		/// Enters teleport mode: the next click on a valid tile within four steps moves the player
		/// there. The role argument is not read.
		/// </summary>
		void OnHandleOpenFixedTransfer(RoleBattle obj)
		{
			this.is_transfer = true;
		}

		/// <summary>
		/// Event entry point that removes one object by its dictionary key.
		/// </summary>
		void e_OnDel(int id)
		{
			Del(id);
		}

		/// <summary>
		/// Advances to the next floor and rebuilds it at once. Floor numbers above 10000 mean boss
		/// floors, and numbers below mean story floors.
		/// </summary>
		void OnNextLevel()
		{
			// Clearing the stored map forces GenerateRandomDungeons to build a new layout rather
			// than repaint the old one.
			Map = null;
			int floor = GameData.Instance().Floor;
			int _floor = floor;
       
			// Leaving boss floor 10000+k goes to story floor 20k+1, for example 10001 → 21 and
			// 10002 → 41; MaxFloor follows.
			if (floor > 10000)
			{
				_floor = (floor % 10000) * 20 + 1;
				GameData.Instance().MaxFloor = _floor;
			}
			else
			{
				// Every twentieth story floor leads to a boss floor: 20 → 10001, 40 → 10002. Any
				// other floor just advances (7 → 8) and raises MaxFloor.
				if (floor % 20 == 0)
				{
					_floor = floor/20 + 10000;
				}
				else
				{
					_floor = floor + 1;
					GameData.Instance().MaxFloor = _floor;
				}
			}

			
			// Through_One_Scene goes out while Floor still holds the old value, and
			// Enter_New_Scene after it holds the new one, so listeners can tell the two apart by
			// reading Floor.
			EventKit.Broadcast("Through_One_Scene");
			UnityEngine.Debug.LogFormat("********* 当前关卡:{0}, 下一关{1} ***********", floor,_floor);
			GameData.Instance().Floor = _floor;
			EventKit.Broadcast("Enter_New_Scene");
			
			StartLevel();

		}
		/// <summary>
		/// Hides the minimap on a zero flag and rebuilds and shows it otherwise; on floors above
		/// 10000 it does nothing.
		/// </summary>
		void OnMinimap(int flag)
		{
			//不要小地图
			if (GameData.Instance().Floor > 10000)
			{
				return;
			}
			if(flag == 0)
			{
				mini.gameObject.SetActive(false);
			}
			else
			{
				// The minimap is redrawn on every show, so objects removed since the last draw no
				// longer appear.
				RefreshMinimaps(1);
				mini.gameObject.SetActive(true);
				var p = mini.transform.parent.localPosition;
				// Cancels the parent's offset, then shifts by half the scaled map size. For
				// example, MSize 0.3, Width 30, Height 20 and the parent at (1, 2) give (-1 - 4.5,
				// -2 + 3) = (-5.5, 1).
				var ps = new UnityEngine.Vector2(-p.x - MSize*  Map.Width/2, -p.y + MSize*  Map.Height/2);
				mini.transform.localPosition = ps;
			}
		}
		/// <summary>
		/// Raycasters for the main Canvas and its Pops child, cached in Start for
		/// CheckPoinerOverUI.
		/// </summary>
		UnityEngine.UI.GraphicRaycaster canvas_raycaster;
		UnityEngine.UI.GraphicRaycaster pops_raycaster;
		/// <summary>
		/// Requires a Canvas object with a Pops child, each carrying a GraphicRaycaster. It also
		/// subscribes the handlers that OnDestroy removes, under the same names.
		/// </summary>
		void Start()
		{
			UnityEngine.Transform tr = UnityEngine.GameObject.Find("Canvas").transform;
			this.canvas_raycaster = tr.GetComponent<UnityEngine.UI.GraphicRaycaster>();
			this.pops_raycaster = tr.Find("Pops").GetComponent<UnityEngine.UI.GraphicRaycaster>();
			EventKit.Subscribe<int>("del object", e_OnDel);
			EventKit.Subscribe<int>("minimap", OnMinimap);
			EventKit.Subscribe("next level", OnNextLevel);
			EventKit.Subscribe<int>("hero exit", OnExit);
			EventKit.Subscribe<RoleBattle>("Fixed_Transfer",OnHandleOpenFixedTransfer);
			EventKit.Subscribe("Fixed_Transfer_Close", OnHandleCloseFixedTransfer);
			EventKit.Subscribe("Random_Transfer",OnHandleRandomTransfer);
		}

		/// <summary>
		/// Unity runs a started coroutine synchronously up to its first yield, and BuildLevel's
		/// only yield is at its end. So the whole floor is built during this call, apart from the
		/// role prefab callback. The walk cache is cleared first because generation appends to it.
		/// </summary>
		public void StartLevel()
		{
			GameData.Instance().InDugeon = true;
			_cache_walks.Clear();
			StartCoroutine(BuildLevel());
			// inBattle is static, so GetInbattle can report it without a reference to this
			// component.
			inBattle = true;
		}

		/// <summary>
		/// Static teardown: marks the player as out of the dungeon and destroys the object tagged
		/// Map, if one exists.
		/// </summary>
		public static void Quit()
		{
			GameData.Instance().InDugeon = false;
			UnityEngine.GameObject tmap = UnityEngine.GameObject.FindGameObjectWithTag("Map");
			if (tmap != null)
			{
				UnityEngine.Object.Destroy(tmap);
			}
		}

		/// <summary>
		/// Picks the theme, sizes the camera, generates the floor, loads themed materials, and then
		/// creates or moves the player. Story floors use theme ((floor-1)/5)%5, so floors 1–5 take
		/// the first pair and floor 26 wraps back to it. Boss floors use ((floor-1)%10)%5, so 10003
		/// gives 2.
		/// </summary>
		IEnumerator BuildLevel()
		{
			// Pairs of entries: the even index names the background music and the odd index is the
			// wall name that selects brushes and materials.
			string[] scene_names = new string[]{  "神秘沙漠","Sand",//1~5,sand
													"野性草原","Grass", //6~10,grass
													"海底遗迹","Sea",//11~15, sea
                                                 	"恐怖地牢","DongXue",//16~20,dongxue
													"天空神殿","Sky"};//21~25,sky
			var floor = GameData.Instance().Floor;
			string bg_name = "神秘沙漠";
			int idx = 0;
			if(floor < 10000)
			{
				//剧情
				idx = (floor-1)/5;
				idx = idx%5;
				bg_name = scene_names[idx * 2];
				WallName = scene_names[idx*2+1];
			}
			else
			{
				idx = (floor - 1)%10;
				idx = idx%5;
				bg_name = scene_names[idx * 2];
				WallName = scene_names[idx*2+1];
			}
			// The music path is built from the even entry of the chosen pair.
			SoundManager.PlayBackground("Music/" + bg_name);//播放背景音乐
			UnityEngine.Transform cam = transform.Find("Camera");
			UnityEngine.Transform tm = transform.Find("TileMap");
			// When there is no TileMap child, the camera, generation and minimap steps are
			// skipped, but the materials and the player below are still handled.
			if (tm != null)
			{
				this.map = tm.GetComponent<TileSystem>();
				// The size passed to the camera next is half the world height that fits HCount
				// cells across the screen width. For example, cell size 1 and HCount 20 on
				// 1920×1080 give 20 × 1080 / 1920 / 2 = 5.625.
				this.m_camera = cam.GetComponent<FollowRole>();
				//屏幕应该可以显示的大小
				m_camera.SetSize(1 * map.CellSize.x * HCount * UnityEngine.Screen.height / UnityEngine.Screen.width / 2);
				
				// The generation coroutine is drained synchronously, so its yields do not spread
				// work over frames and the map is complete before the minimap is drawn. idx also
				// selects the obstacle prefab set on story floors.
				IEnumerator en =  GenerateRandomDungeons(idx);
				while (en.MoveNext()) ;
				
				// The minimap starts hidden and is drawn once from the new map; OnMinimap shows it
				// later.
				UnityEngine.Transform tf = transform.Find("Camera/MiniMap");
				if (tf != null)
				{
					mini = tf.GetComponent<TileSystem>();
					if (mini != null)
					{
						mini.gameObject.SetActive(false);
						RefreshMinimaps(0);
					}
				}
			}
			//背景图特殊处理
			UnityEngine.MeshRenderer mr = transform.Find("Camera/Background").GetComponent<UnityEngine.MeshRenderer>();
			// Materials are loaded by the lower-cased wall name: Sea gives Maps/bg_sea for the
			// background and Maps/sea_inner for the Inner mesh built during generation.
			mr.sharedMaterial = UnityEngine.Resources.Load<UnityEngine.Material>(string.Format("Maps/bg_{0}", WallName.ToLower()));
			mr = transform.Find("Inner").GetComponent<UnityEngine.MeshRenderer>();
			mr.sharedMaterial = UnityEngine.Resources.Load<UnityEngine.Material>(string.Format("Maps/{0}_inner", WallName.ToLower()));

			

			//加载人物
			if (Main == null)
			{
				// The player is created only once. Later floors just move the existing object to
				// the new Pos.
				ResManager.LoadPrefab("Roles/role", (UnityEngine.GameObject obj) =>
				{
					UnityEngine.GameObject duplicate = UnityEngine.Object.Instantiate(obj);
					if(duplicate != null)
					{
						var dt = duplicate.transform;
						dt.SetParent(transform);
						dt.localScale = UnityEngine.Vector3.one;
						UnityEngine.Vector3 p = new UnityEngine.Vector3( 0.5f+Pos.column, -0.5f-Pos.row, 0);
						dt.localPosition = p;
						Main = duplicate.GetComponent<RoleController>();
						FollowRole fr = m_camera.GetComponent<FollowRole>();
						fr.Target = dt;
						Main.Level = this;
						// Equipment events are broadcast half a second after the player object is
						// created, through a DOTween delayed call.
						DG.Tweening.DOVirtual.DelayedCall(0.5f, () => {
							EquipMain();
						});
					}
				});
			}
			else
			{
				var dt = Main.transform;
				UnityEngine.Vector3 p = new UnityEngine.Vector3( 0.5f+Pos.column, -0.5f-Pos.row, 0);
				dt.localPosition = p;
			}
			// Hides the wait panel once the floor is built.
			AuxExPanel.ToggleWait(false);
			yield return null;
		}
		/// <summary>
		/// Broadcasts one change event for each equipped item whose part code is 1 (weapon), 6
		/// (shield) or 3 (head); other part codes are ignored. Any slot still holding its default
		/// id afterwards gets the default broadcast, so all three slots receive at least one event.
		/// </summary>
		public void EquipMain()
		{
			//初始装备
			int _head_id = 3002;	//初始头盔
			int _weapon_id = 3001;	//初始武器
			int _shield_id = 3003;	//初始盾
			GameData vdm = GameData.Instance();
			for (int i = 0; i < vdm.Data.Equips.Count; i++)
			{
				EquipmentStruct es = Parser.GetEquipment(vdm.Data.Equips[i].ID.ToString());
				switch (es.part)
				{
					case 1://武器
						EventKit.Broadcast<int>("change weapon", vdm.Data.Equips[i].ID);
						_weapon_id = vdm.Data.Equips[i].ID;
						break;
					case 6://盾
						EventKit.Broadcast<int>("change shield", vdm.Data.Equips[i].ID);
						_shield_id = vdm.Data.Equips[i].ID;
						break;
					case 3://头盔
						EventKit.Broadcast<int>("change head", vdm.Data.Equips[i].ID);
						_head_id = vdm.Data.Equips[i].ID;
						break;
				}
			}
			if (_head_id == 3002)
				EventKit.Broadcast<int>("change head", _head_id);
			if (_weapon_id == 3001)
				EventKit.Broadcast<int>("change weapon", _weapon_id);
			if (_shield_id == 3003)
				EventKit.Broadcast<int>("change shield", _shield_id);
		}

		/// <summary>
		/// A teleport target must differ from the current tile, pass CheckTile, and hold no object
		/// under its row*10000+column key.
		/// </summary>
		bool CanTeleportPos(TileIndex tile)
		{
			if (tile.row == Pos.row && tile.column == Pos.column)
			{
				return false;
			}
			Cell cell = this.Map.GetCell(tile.row, tile.column);
			bool ret = CheckTile(cell);
			if(!ret)
			{
				return ret;
			}
			int idx = tile.row * 10000 + tile.column;
			var obj = FindMonster(idx);
			if (obj != null)
			{
				return false;
			}
			return true;
		}
		/// <summary>
		/// Clears all spawned objects, then builds the map (or reuses GameData's) and visits every
		/// cell once. Each visit paints a checkerboard floor, spawns objects and collects
		/// inner-mesh quads. Story floors, below 10000, use a random layout; other floors use a
		/// fixed 21-by-9 layout with one boss.
		/// </summary>
		IEnumerator GenerateRandomDungeons(int floorIdx)
		{
			// Old objects are destroyed and the dictionary emptied before any AddObject call,
			// since Dictionary.Add throws on a key that is already present.
			foreach (var item in Objects)
			{
				BaseObject val = item.Value;
				if (val != null)
				{
					UnityEngine.Object.Destroy(val.gameObject);
				}
			}
			Objects.Clear();
			Stopwatch sw = Stopwatch.StartNew();
			TimeSpan old_elapsed = sw.Elapsed;
			mBrushes = GetComponent<RuntimeBrushDatabase>();
			// Each theme uses three brushes: the wall name itself for walls, and the suffixes 1
			// and 2 for the two alternating floor tiles.
			Brush wallBrush = mBrushes.Lookup(WallName).Brush;
			Brush tileBrush1 = mBrushes.Lookup(WallName + "1").Brush;
			Brush tileBrush2 = mBrushes.Lookup(WallName + "2").Brush;

			int floor = GameData.Instance().Floor;
			//销毁上一层的地板网格
			if (mf != null)
			{
				// The previous floor's mesh is destroyed explicitly, because replacing a
				// runtime-created sharedMesh does not free the old one.
				UnityEngine.Object.Destroy(mf.sharedMesh);
			}
			//地板
			mf = transform.Find("Inner").gameObject.GetComponent<UnityEngine.MeshFilter>();
			// Fresh mesh for this floor, filled from vets and trs after every cell has been
			// visited.
			UnityEngine.Mesh mesh = new UnityEngine.Mesh();
			mf.sharedMesh = mesh;
			//地板的顶点和三角形顶点列表
			List<UnityEngine.Vector3> vets = new List<UnityEngine.Vector3>();
			List<int> trs = new List<int>();

			// True only when a new layout was generated. It decides whether the player starts on
			// the up stairway or is restored from LastPos.
			bool isNew = false;
			if (floor < 10000)
			{
				//1 - 10000是剧情关卡
				if (Map == null)
				{
					//地图
					UnityEngine.Debug.Log("*** 新生成地图 ***:" + floor);
					int minRows = 20;
					int maxRows = 35;
					int minCols = 15;
					int maxCols = 25;
					int roomCountMin = 2;//最小房间数
					int roomCountMax = 5;//最大房间数
					// Early floors get smaller maps. mul = 5 - (floor-1)%5 is 5 on floors 1, 6 and
					// 11, and drops to 1 on floors 5, 10 and 15, where nothing shrinks. Floor 1
					// gets row bounds 10/15, column bounds 10/15 and rooms 1/3. Floor 4 (mul 2)
					// gets 16/27, 13/21 and 2/5, because the truncated 0.4 and 0.8 become 0.
					if (floor <= 15)
					{
						int mul = 5 - (floor - 1) % 5;
						if (mul > 1)
						{
							minRows -= 2 * mul;
							maxRows -= 4 * mul;
							minCols -= 1 * mul;
							maxCols -= 2 * mul;
							roomCountMin -= (int)(0.2f * mul);
							roomCountMax -= (int)(0.4f * mul);
						}
					}
					mGenerator = new DungeonGenerator<Cell>();
					// Seeded from the current time cast to int, so each new layout differs.
					mBuilder = mGenerator.GenerateA()
										 .WithSeed((int)GameUtil.GetTime())
										 .DungeonOfSize(GameUtil.Random(minRows, maxRows), GameUtil.Random(minCols, maxCols))
										 .WithRoomCount(GameUtil.Random(roomCountMin, roomCountMax))
										 .WithRoomSize(3, 15, 2, 10)
										 .WithSparseness(0.5)
										 .WithRandomness(1.0);
					// Stored through the Map property, so the layout stays in GameData until
					// OnNextLevel or OnExit clears it.
					Map = mBuilder.Now();
					isNew = true;
				}
				

				UnityEngine.Debug.LogFormat("*** 成功构建地图 行数:{0},列数:{1}, 耗时:{2}秒.", Map.Width, Map.Height, (sw.Elapsed - old_elapsed).TotalSeconds);
				yield return null;
				old_elapsed = sw.Elapsed;
				// The scene table row for this floor supplies the chest and monster probabilities;
				// GetBuffLeft sets how many trap cells can get a buff.
				SceneStruct ss = Parser.GetScene(floor.ToString());
				int buffcount = GameData.Instance().GetBuffLeft();
				// The bulk edit brackets all painting, and EraseAllTiles removes the previous
				// floor's tiles first.
				map.BulkEditBegin();
				map.EraseAllTiles();
				foreach (Cell cell in Map.GetAllCells())
				{
					int Row = cell.Row;
					int Column = cell.Column;
					switch (cell.Terrain)
					{
						// Checkerboard: an even Row + Column uses the first floor brush, so (3,5)
						// gets brush 1 and (3,4) gets brush 2.
						case ObjectType.Room:
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}

							// Only plain room cells enter the walk cache, stored as row in x and
							// column in y, which OnHandleRandomTransfer reads back.
							_cache_walks.Add(new UnityEngine.Vector2(Row, Column));
							break;
						// A new map starts the player on the up stairway and saves it as LastPos
						// (row 12, column 7 → 120007). A reused map restores the saved tile
						// instead, so re-entering keeps the player's place.
						case ObjectType.UpStairway:
							//主人
							if (isNew)
							{
								Pos.row = Row;
								Pos.column = Column;
								GameData.Instance().LastPos = Pos.row * 10000 + Pos.column;
							}
							else
							{
								//这里缓存:
								int t_pos = GameData.Instance().LastPos;
								Pos.column = t_pos % 10000;
								Pos.row = t_pos / 10000;
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						// Each down stairway gets a Gate registered with flag 0 at its cell.
						case ObjectType.DownStairway:
							//出口
							UnityEngine.Debug.Log("------------------ teleport -----------------:" + Row + "," + Column);
							UnityEngine.GameObject gate = UnityEngine.Resources.Load<UnityEngine.GameObject>("Maps/Gate");
							if (gate != null)
							{
								UnityEngine.GameObject duplicate_gate = UnityEngine.Object.Instantiate(gate);
								var t = duplicate_gate.transform;
							   
								t.SetParent(transform);
								t.localScale = UnityEngine.Vector3.one;
								t.localPosition = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
								Gate ga = duplicate_gate.GetComponent<Gate>();
								if (ga != null)
								{
									AddObject(0, Row, Column, ga);
								}
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						// Buffs appear only on unbroken trap cells, and only while buffcount
						// lasts. The post-decrement lets exactly that many through: with 2 left,
						// the first two unbroken trap cells visited get one. The random value
						// picks Buff1 or Buff2 and is also stored as the drop's flag.
						case ObjectType.Trap:
							//buff
							if (!cell.Broken)
							{
								if (buffcount-- > 0)
								{
									
									//buff1:神速 buff2:麻痹
									int r = GameUtil.Random(1, 2);
									UnityEngine.GameObject gate1 = UnityEngine.Resources.Load<UnityEngine.GameObject>("Maps/Buff"+r.ToString());
									if (gate1 != null)
									{
										UnityEngine.GameObject duplicate_Drop = UnityEngine.Object.Instantiate(gate1);
										var t = duplicate_Drop.transform;
										t.SetParent(transform);
										t.localScale = UnityEngine.Vector3.one;
										t.localPosition = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
										Drop drop = duplicate_Drop.GetComponent<Drop>();
										if (drop != null)
										{
											AddObject(r, Row, Column, drop);
										}
									}
								}
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						// Obstacles spawn whether or not the cell is broken. The prefab path
						// combines the theme index floorIdx with a variant from
						// GameUtil.Random(1,4).
						case ObjectType.Obstacle:
							//障碍
							int obstacle_index = GameUtil.Random(1,4);
							UnityEngine.GameObject obstacle = UnityEngine.Resources.Load<UnityEngine.GameObject>(string.Format("Maps/装饰/障碍{0}_{1}",floorIdx,obstacle_index));
							if (obstacle != null)
							{
								UnityEngine.GameObject Obstacle = UnityEngine.Object.Instantiate(obstacle);
								var t = Obstacle.transform;
								t.SetParent(transform);
								t.localScale = UnityEngine.Vector3.one;
								t.localPosition = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
								Obstacle o = Obstacle.GetComponent<Obstacle>();
								if (o != null)
								{
									AddObject(obstacle_index, Row, Column, o);
								}
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						// The chest type is a weighted pick from casepro percentages. With [60,
						// 30, 10] and a roll of 75, the running sum first passes 75 at 90, giving
						// type 2. A roll beyond the total keeps type 1.
						case ObjectType.Item:
							//箱子
							if (!cell.Broken)
							{
								int case_index = 1;
								double sum_case = 0;
								double rp = GameUtil.Random(0d, 100d);
								for (int i = 0; i < ss.casepro.Count; i++)
								{
									sum_case += ss.casepro[i];
									if (rp < sum_case)
									{
										case_index = i + 1;
										break;
									}
								}
								UnityEngine.GameObject Chest = UnityEngine.Resources.Load<UnityEngine.GameObject>("Maps/箱子" + case_index.ToString());
								if (Chest != null)
								{
									UnityEngine.GameObject TreasureBox = UnityEngine.Object.Instantiate(Chest);
									var t = TreasureBox.transform;
									t.SetParent(transform);
									t.localScale = UnityEngine.Vector3.one * 1.2f;
									t.localPosition = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
									TreasureBox tb = TreasureBox.GetComponent<TreasureBox>();
									if (tb != null)
									{
										AddObject(case_index, Row, Column, tb);
									}
								}
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						// Empty cells become walls only when some adjacent cell is not empty. Each
						// such neighbour sets a bit: 0x01 left, 0x02 right, 0x04 above, 0x08
						// below, 0x10 upper left, 0x20 upper right, 0x40 lower left, 0x80 lower
						// right, with row growing downward.
						case TerrainType.None:
							bool bInvalid = false;
							int c = 0;
							foreach (Cell hc in Map.GetAllAdjacentCells(cell, true))
							{
								if (hc.Terrain != ObjectType.None)
								{
									{
										bInvalid = true;
										if (hc.Row == Row)
										{
											if (hc.Column < Column)
											{
												c |= 0x01;
											}
											else
											{
												c |= 0x02;
											}
										}
										else if (hc.Column == Column)
										{
											if (hc.Row < Row)
											{
												c |= 0x04;
											}
											else
											{
												c |= 0x08;
											}
										}
										else if (hc.Row < Row)
										{
											if (hc.Column < Column)
											{
												c |= 0x10;
											}
											else
											{
												c |= 0x20;
											}
										}
										else if (hc.Column < Column)
										{
											c |= 0x40;
										}
										else
										{
											c |= 0x80;
										}
									}

								}
							}


							if (bInvalid)
							{
								// Besides the wall tile, quads are added to the inner mesh on the
								// sides of this cell that face open cells. Each quad appends its
								// corners as top-left, bottom-left, bottom-right, top-right in x =
								// column, y = -row. Its two triangles are indexed from the list's
								// earlier length.
								wallBrush.PaintTile(map, Column, Row);

								// A left neighbour fills the left half of the cell, which already
								// holds both left corners, so bits 0x10 and 0x40 are cleared; the
								// right half clears 0x20 and 0x80 the same way. A wall at row 3,
								// column 4 with open cells to its left and upper left adds one
								// quad, x 4 to 4.5 and y -3 to -4, and no separate corner.
								if ((c & 0x01) != 0)
								{
									UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row, 0);
									UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0, -Row - 1, 0);
									UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1, 0);
									UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
									int last_index = vets.Count;
									vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
									trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									c &= ~(0x10);
									c &= ~(0x40);
								}
								if ((c & 0x02) != 0)
								{
									UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
									UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1, 0);
									UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 1, 0);
									UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row, 0);
									int last_index = vets.Count;
									vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
									trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									c &= ~(0x20);
									c &= ~(0x80);
								}
								// When both halves are filled the whole cell is covered, so the
								// rest is skipped. Otherwise the top and bottom halves follow,
								// each clearing its two corners, and any corner bit still set then
								// adds a quarter quad.
								if ((c & 0x01) == 0 || (c & 0x02) == 0)
								{
									//裁出一个【
									if ((c & 0x04) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
										c &= ~(0x20);
										c &= ~(0x10);
									}
									//裁出一个】
									if ((c & 0x08) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 1, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 1, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row - 0.5f, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
										c &= ~(0x40);
										c &= ~(0x80);
									}
									//裁出一个_|
									if ((c & 0x10) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									}
									//裁出一个_|
									if ((c & 0x20) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									}
									//裁出一个_|_
									if ((c & 0x40) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 1f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});

									}
									//裁出一个_|_
									if ((c & 0x80) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1f, -Row - 1f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1f, -Row - 0.5f, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									}
								}
							}
							break;
						// Any other terrain is a monster spot, skipped once the cell is Broken.
						// monspro holds (id, percent) pairs. With [101, 70, 102, 30], a roll of 80
						// passes 70 at id 101 and reaches 100 at id 102, which is chosen. A roll
						// beyond the total keeps the last id, and an empty list leaves id 0.
						default:
							if (!cell.Broken)
							{
								int MonsterID = 0;//怪物id
								int count = ss.monspro.Count / 2;//总共多少种怪
								double rp = GameUtil.Random(0d, 100d);
								double sum = 0;
								for (int i = 0; i < count; i++)
								{
									MonsterID = (int)ss.monspro[i * 2];
									sum += ss.monspro[i * 2 + 1];
									if (rp < sum)
									{
										break;
									}
								}
								//概率是怪物的时候更新成精英怪
								MonsterStruct monster = Parser.GetMonster(MonsterID.ToString());
								// A 3 percent elite chance switches the id to the table's elite
								// id, or logs an error when that id is 0. The model still comes
								// from the entry read for the base monster.
								float checkChance = 3f;
								float p = GameUtil.Random(0f, 100f);
								if (p <= checkChance)
								{
									if (monster.elite == 0)
									{
										UnityEngine.Debug.LogErrorFormat("error,elite is zero,rid:{0}", MonsterID);
									}
									else
									{
										MonsterID = monster.elite;
									}
								}

								UnityEngine.GameObject model = UnityEngine.Resources.Load<UnityEngine.GameObject>("Roles/" + monster.model);
								// A missing model falls back to a fixed prefab, so the spawn still
								// happens.
								if(model == null)
								{
									UnityEngine.Debug.LogError(string.Format("{0}资源模型不存在,暂时用哥布林代替",monster.model));
									model = UnityEngine.Resources.Load<UnityEngine.GameObject>("Roles/哥布林");
								}
								UnityEngine.GameObject duplicate = UnityEngine.Object.Instantiate(model);
								// The object is named after its row*10000+column key, so row 4,
								// column 9 gives 40009.
								int instanceid = Row * 10000 + Column;
								duplicate.name = instanceid.ToString();
								var t = duplicate.transform;
								t.SetParent(transform);
								t.localScale = UnityEngine.Vector3.one;
								UnityEngine.Vector3 p1 = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
								t.localPosition = p1;
								//对特殊怪物渲染，如果是boss则加特效
								if(MonsterID > 50000)
								{
									// Ids above 50000 get an extra effect object parented at the
									// monster's origin.
									UnityEngine.GameObject special = UnityEngine.Resources.Load<UnityEngine.GameObject>("Effects/jingying");
									UnityEngine.GameObject boss = UnityEngine.Object.Instantiate(special);
									var tp = boss.transform;
									tp.SetParent(t);
									tp.localPosition = UnityEngine.Vector3.zero;
									tp.localScale = UnityEngine.Vector3.one;
									tp.name = "jingying";
								}
								RoleController rc = duplicate.GetComponent<RoleController>();
								rc.RoleID = MonsterID;
								
								// Dictionary.Add inside AddMonster throws if another object
								// already holds the same id.
								AddMonster(Row,Column, rc);
							}
							// The monster's cell is still painted as floor beneath it.
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
					}
				}
				// Ends the bulk edit so the tile system applies everything painted above.
				map.BulkEditEnd();

			}
			else
			{
                //三巨头
				if (Map == null)
				{
					// Boss floors also reuse a stored map; otherwise they build a fixed 21-by-9
					// layout through NowEx, with no room settings.
					mGenerator = new DungeonGenerator<Cell>();
					mBuilder = mGenerator.GenerateA()
                                        .WithSeed((int)GameUtil.GetTime())
										.DungeonOfSize(21, 9);
					Map = mBuilder.NowEx();
				}

				UnityEngine.Debug.LogFormat("*** 成功构建地图 行数:{0},列数:{1}, 耗时:{2}秒.", Map.Width, Map.Height, (sw.Elapsed - old_elapsed).TotalSeconds);
				yield return null;
				old_elapsed = sw.Elapsed;
				int buffcount = GameData.Instance().GetBuffLeft();
				map.BulkEditBegin();
				map.EraseAllTiles();
				foreach (Cell cell in Map.GetAllCells())
				{
					int Row = cell.Row;
					int Column = cell.Column;
                                        // The player start is fixed at row 5, column 2 and written
                                        // to LastPos. It is reassigned on every cell, but the
                                        // value never changes.
                                        Pos.row = 5;
					Pos.column = 2;
					GameData.Instance().LastPos = Pos.row * 10000 + Pos.column;

					switch (cell.Terrain)
					{
						// This branch handles only Room, DownStairway, Obstacle, Item and None
						// cells. All other terrain, the up stairway included, is neither painted
						// nor populated, and nothing is added to the walk cache.
						case ObjectType.Room:
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						case ObjectType.DownStairway:
							//出口
							UnityEngine.Debug.Log("------------------ teleport -----------------:" + Row + "," + Column);
							UnityEngine.GameObject gate = UnityEngine.Resources.Load<UnityEngine.GameObject>("Maps/Gate");
							if (gate != null)
							{
								UnityEngine.GameObject duplicate_gate = UnityEngine.Object.Instantiate(gate);
								var t = duplicate_gate.transform;

								t.SetParent(transform);
								t.localScale = UnityEngine.Vector3.one;
								t.localPosition = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
								Gate ga = duplicate_gate.GetComponent<Gate>();
								if (ga != null)
								{
									AddObject(0, Row, Column, ga);
								}
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						// Boss-floor obstacles use the plain obstacle prefabs with variant
						// Random(1,3) and ignore floorIdx; CheckTile lets the player walk onto
						// obstacles on floors above 10000.
						case ObjectType.Obstacle:
							//障碍
							int obstacle_index = GameUtil.Random(1, 3);
							UnityEngine.GameObject obstacle = UnityEngine.Resources.Load<UnityEngine.GameObject>("Maps/障碍"+obstacle_index.ToString());
							if (obstacle != null)
							{
								UnityEngine.GameObject Obstacle = UnityEngine.Object.Instantiate(obstacle);
								var t = Obstacle.transform;
								t.SetParent(transform);
								t.localScale = UnityEngine.Vector3.one;
								t.localPosition = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
								Obstacle o = Obstacle.GetComponent<Obstacle>();
								if (o != null)
								{
									AddObject(obstacle_index, Row, Column, o);
								}
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						// Every item cell here gets a gem chest, whatever its Broken flag.
						case ObjectType.Item:
							//箱子
							int case_index = (int)TBOX.GEM;
							UnityEngine.GameObject Chest = UnityEngine.Resources.Load<UnityEngine.GameObject>("Maps/箱子"+case_index.ToString());
							if (Chest != null)
							{
								UnityEngine.GameObject TreasureBox = UnityEngine.Object.Instantiate(Chest);
								var t = TreasureBox.transform;
								t.SetParent(transform);
								t.localScale = UnityEngine.Vector3.one*1.2f;
								t.localPosition = new UnityEngine.Vector3(0.5f + Column, -0.5f - Row, 0);
								TreasureBox tb = TreasureBox.GetComponent<TreasureBox>();
								if (tb != null)
								{
									AddObject(case_index, Row, Column, tb);
								}
							}
							if ((Row + Column) % 2 == 0)
							{
								tileBrush1.PaintTile(map, Column, Row);
							}
							else
							{
								tileBrush2.PaintTile(map, Column, Row);
							}
							break;
						case TerrainType.None:
							bool bInvalid = false;
							int c = 0;
							foreach (Cell hc in Map.GetAllAdjacentCells(cell, true))
							{
								if (hc.Terrain != ObjectType.None)
								{
									{
										bInvalid = true;
										if (hc.Row == Row)
										{
											if (hc.Column < Column)
											{
												c |= 0x01;
											}
											else
											{
												c |= 0x02;
											}
										}
										else if (hc.Column == Column)
										{
											if (hc.Row < Row)
											{
												c |= 0x04;
											}
											else
											{
												c |= 0x08;
											}
										}
										else if (hc.Row < Row)
										{
											if (hc.Column < Column)
											{
												c |= 0x10;
											}
											else
											{
												c |= 0x20;
											}
										}
										else if (hc.Column < Column)
										{
											c |= 0x40;
										}
										else
										{
											c |= 0x80;
										}
									}

								}
							}


							if (bInvalid)
							{
								wallBrush.PaintTile(map, Column, Row);

								if ((c & 0x01) != 0)
								{
									UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row, 0);
									UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0, -Row - 1, 0);
									UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1, 0);
									UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
									int last_index = vets.Count;
									vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
									trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									c &= ~(0x10);
									c &= ~(0x40);
								}
								if ((c & 0x02) != 0)
								{
									UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
									UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1, 0);
									UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 1, 0);
									UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row, 0);
									int last_index = vets.Count;
									vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
									trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									c &= ~(0x20);
									c &= ~(0x80);
								}
								if ((c & 0x01) == 0 || (c & 0x02) == 0)
								{
									//裁出一个【
									if ((c & 0x04) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
										c &= ~(0x20);
										c &= ~(0x10);
									}
									//裁出一个】
									if ((c & 0x08) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 1, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 1, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row - 0.5f, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
										c &= ~(0x40);
										c &= ~(0x80);
									}
									//裁出一个_|
									if ((c & 0x10) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									}
									//裁出一个_|
									if ((c & 0x20) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column + 0.5f, -Row, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1, -Row, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									}
									//裁出一个_|_
									if ((c & 0x40) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column, -Row - 1f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});

									}
									//裁出一个_|_
									if ((c & 0x80) != 0)
									{
										UnityEngine.Vector3 pos_0 = new UnityEngine.Vector3(Column + 0.5f, -Row - 0.5f, 0);
										UnityEngine.Vector3 pos_1 = new UnityEngine.Vector3(Column + 0.5f, -Row - 1f, 0);
										UnityEngine.Vector3 pos_2 = new UnityEngine.Vector3(Column + 1f, -Row - 1f, 0);
										UnityEngine.Vector3 pos_3 = new UnityEngine.Vector3(Column + 1f, -Row - 0.5f, 0);
										int last_index = vets.Count;
										vets.AddRange(new UnityEngine.Vector3[] { pos_0, pos_1, pos_2, pos_3 });
										trs.AddRange(new int[]{last_index+2,last_index+1,last_index,
															last_index,last_index+3,last_index+2});
									}
								}
							}
							break;
						default:
							break;
					}

				}

				map.BulkEditEnd();
				
				// The boss id is 90000 plus the boss-floor number, so floor 10003 gives 90003; the
				// boss is placed at row 5, column 13.
				int boss_id = floor % 10000 + 90000;
				int boss_row = 5;
				int boss_column = 13;
				BossStruct boss = Parser.GetBoss(boss_id.ToString());
				UnityEngine.GameObject model = UnityEngine.Resources.Load<UnityEngine.GameObject>("Roles/" + boss.model);
				if (model == null)
				{
					UnityEngine.Debug.LogError(string.Format("{0}资源模型不存在,暂时用哥布林代替", boss.model));
					model = UnityEngine.Resources.Load<UnityEngine.GameObject>("Roles/哥布林");
				}
				UnityEngine.GameObject duplicate = UnityEngine.Object.Instantiate(model);
				int instanceid = boss_row * 10000 + boss_column;
				duplicate.name = instanceid.ToString();
				var bt = duplicate.transform;
				bt.SetParent(transform);
				bt.localScale = UnityEngine.Vector3.one;
				UnityEngine.Vector3 p1 = new UnityEngine.Vector3(0.5f + boss_column, -0.5f - boss_row, 0);
				bt.localPosition = p1;
				RoleController rc = duplicate.GetComponent<RoleController>();
				rc.RoleID = boss_id;
				
				// The same controller is passed to AddMonster for each of the nine cells from
				// (4,12) to (6,14), and Init runs again at each one.
				for (int i = -1; i <= 1; i++)
				{
					for (int j = -1; j <= 1; j++)
					{
						AddMonster(boss_row + i, boss_column + j, rc);
					}
				}

			}

			// Vertices must be set before triangles, because Unity rejects triangle indices beyond
			// the current vertex count.
			mesh.vertices = vets.ToArray();
			mesh.triangles = trs.ToArray();
			RefreshAllTiles();
			UnityEngine.Debug.LogFormat("*** 绘制地图 耗时:{2}秒.", Map.Width, Map.Height, (sw.Elapsed - old_elapsed).TotalSeconds);
			yield return null;


			UnityEngine.Debug.LogWarningFormat("*** 建立地图总耗时:{0}秒.", sw.Elapsed);
			UnityEngine.Debug.Log("end:" + UnityEngine.Time.timeSinceLevelLoad);
			yield return null;
		}

		/// <summary>
		/// Initialises the role at (r, c), stores it under its Id and gives it this level as its
		/// Level.
		/// </summary>
		private void AddMonster(int r, int c, RoleController _rc) {
			_rc.Init(r,c);
			Objects.Add(_rc.Id, _rc);
			_rc.Level = this;
		}

		/// <summary>
		/// Sets the flag before Init, then stores the object under its Id; Add throws on a
		/// duplicate key.
		/// </summary>
		private void AddObject(int flag ,int r, int c, BaseObject _obj) {
			_obj.Flag = flag;
			_obj.Init(r,c);
			Objects.Add(_obj.Id, _obj);
		}

		/// <summary>
		/// Calls OnDel on the object and drops it from the dictionary; an id not present is
		/// ignored.
		/// </summary>
		private void Del(int id)
		{
			BaseObject val = null;
			if (Objects.TryGetValue(id, out val))
			{
				val.OnDel();
				Objects.Remove(id);
			}
		}

		/// <summary>
		/// Returns whatever object sits under the key, not only monsters, or null when the key is
		/// free.
		/// </summary>
		public BaseObject FindMonster(int _idx)
		{
			BaseObject val = null;
			Objects.TryGetValue(_idx, out val);
			return val;
		}
		/// <summary>
		/// Redraws the minimap from the current Map and Objects. It clears old markers and paints
		/// MiniWall on empty or obstacle cells that touch a non-empty cell. It then adds gate,
		/// drop, chest and enemy markers, and last the player marker at Pos. Positions are cell
		/// centres scaled by MSize, with row going down.
		/// </summary>
		public void RefreshMinimaps(int _flag)
		{
			if (mini == null)
				return;
			UnityEngine.Transform tr = mini.transform.Find("root");
			// Children are detached before Destroy because Destroy only takes effect later in the
			// frame. Without detaching, childCount would never drop and the loop would not end.
			while (tr.childCount > 0)
			{
				UnityEngine.Transform t = tr.GetChild(0);
				t.SetParent(null);
				UnityEngine.Object.Destroy(t.gameObject);
			}
			Brush wallBrush = mBrushes.Lookup("MiniWall").Brush;
			if (mini != null)
			{
				mini.BulkEditBegin();
				mini.EraseAllTiles();
				foreach (Cell cell in Map.GetAllCells())
				{
					int Row = cell.Row;
					int Column = cell.Column;
					switch (cell.Terrain)
					{
						case ObjectType.DownStairway:
							//出口
							UnityEngine.GameObject gate = UnityEngine.Resources.Load<UnityEngine.GameObject>("Maps/Gate");
							if (gate != null)
							{
								UnityEngine.GameObject duplicate_gate = UnityEngine.Object.Instantiate(gate);
								var t = duplicate_gate.transform;

								t.SetParent(tr);
								t.localScale = UnityEngine.Vector3.one * MSize;
								t.localPosition = new UnityEngine.Vector3((0.5f + Column) * MSize, -(0.5f + Row) * MSize, 0);
								Gate ga = duplicate_gate.GetComponent<Gate>();
								if (ga != null)
								{
									ga.InitMini(Row, Column);
								}
							}
							break;
						case ObjectType.Obstacle:
						// Obstacle cells fall through to the wall test, so on the minimap they
						// look like walls when next to a non-empty cell.
						case TerrainType.None:
							bool bInvalid = false;
							foreach (Cell hc in Map.GetAllAdjacentCells(cell, true))
							{
								if (hc.Terrain != ObjectType.None)
								{
									bInvalid = true;
									break;
								}
							}
							if (bInvalid)
							{
								wallBrush.PaintTile(mini, Column, Row);
							}

							break;
						default:
							break;
					}

				}

			}

			//画怪物：
			foreach (KeyValuePair<int, BaseObject> item in Objects)
			{
				// These are exact type checks, so subclasses of Drop, TreasureBox or
				// RoleController get no marker. Drops and chests are cloned from the live objects
				// at half scale; monsters use a separate enemy marker.
				if (item.Value.GetType() == typeof(Drop))
				{
					Drop obj = item.Value.GetComponent<Drop>();
					UnityEngine.GameObject duplicate_drop = UnityEngine.Object.Instantiate(item.Value.gameObject);
					if (obj != null && duplicate_drop != null)
					{
						var t = duplicate_drop.transform;

						t.SetParent(tr);
						t.localScale = UnityEngine.Vector3.one*0.5f;
						// X is used as the row and Y as the column here.
						t.localPosition = new UnityEngine.Vector3((0.5f + obj.Y) * MSize, -(0.5f + obj.X) * MSize, 0);
						Drop obup = duplicate_drop.GetComponent<Drop>();
						if (obup != null)
						{
							obup.InitMini(obj.X, obj.Y);
						}
					}
				}
				else if (item.Value.GetType() == typeof(TreasureBox))
				{
					TreasureBox obj = item.Value.GetComponent<TreasureBox>();
					UnityEngine.GameObject duplicate_box = UnityEngine.Object.Instantiate(item.Value.gameObject);
					if (obj != null && duplicate_box != null)
					{
						var t = duplicate_box.transform;

						t.SetParent(tr);
						t.localScale = UnityEngine.Vector3.one * 0.5f;
						t.localPosition = new UnityEngine.Vector3((0.5f + obj.Y) * MSize, -(0.5f + obj.X) * MSize, 0);
						TreasureBox obup = duplicate_box.GetComponent<TreasureBox>();
						if (obup != null)
						{
							obup.InitMini(obj.X, obj.Y);
						}
					}
				}
				else if (item.Value.GetType() == typeof(RoleController))
				{
					//sprite 图片的
					RoleController obj = item.Value.GetComponent<RoleController>();
					UnityEngine.Object enemy = UnityEngine.Resources.Load("Maps/敌人");
					if (obj != null && enemy != null)
					{
						UnityEngine.GameObject duplicate_enemy = UnityEngine.Object.Instantiate(enemy) as UnityEngine.GameObject;
						var t = duplicate_enemy.transform;

						t.SetParent(tr);
						t.localScale = UnityEngine.Vector3.one*0.5f;
						t.localPosition = new UnityEngine.Vector3((0.5f + obj.Y) * MSize, -(0.5f + obj.X) * MSize, 0);
					}
				}
			}
			//主角
			UnityEngine.Object zhujue = UnityEngine.Resources.Load("Maps/主角");
			// The player marker is drawn at Pos at 1.2 scale.
			UnityEngine.GameObject duplicate_zhujue = UnityEngine.Object.Instantiate(zhujue) as UnityEngine.GameObject;
			var t1 = duplicate_zhujue.transform;

			t1.SetParent(tr);
			t1.localScale = UnityEngine.Vector3.one * 1.2f;
			t1.localPosition = new UnityEngine.Vector3((0.5f + Pos.column) * MSize, -(0.5f + Pos.row) * MSize, 0);

			mini.BulkEditEnd();
		}

		void RefreshAllTiles()
		{
			map.RefreshTiles();
		}
		/// <summary>
		/// Polls mouse input every frame.
		/// </summary>
		void Update()
		{
			CheckInput();
		}

		/// <summary>
		/// True when the pointer hits a graphic on the main Canvas or, failing that, on the Pops
		/// canvas; the click is then left to the UI.
		/// </summary>
		bool CheckPoinerOverUI()
		{
			UnityEngine.EventSystems.PointerEventData pe = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current);
			pe.pressPosition = UnityEngine.Input.mousePosition;
			pe.position = UnityEngine.Input.mousePosition;
			List<UnityEngine.EventSystems.RaycastResult> list = new List<UnityEngine.EventSystems.RaycastResult>();
			this.canvas_raycaster.Raycast(pe, list);
			bool ret = list.Count > 0;
			if (!ret)
			{
				list.Clear();
				this.pops_raycaster.Raycast(pe, list);
				ret = list.Count > 0;
			}
			return ret;
		}


		bool is_transfer = false;

		/// <summary>
		/// Handles a left click. A role at the clicked tile gets OnClick, and in teleport mode a
		/// valid tile within Manhattan distance 4 takes the player there at the cost of item 51.
		/// Always returns false.
		/// </summary>
		bool CheckInput()
		{
			if (CheckPoinerOverUI())
			{
				return false;
			}
			if(Main == null)
			{
				return false;
			}
			if (UnityEngine.Input.GetMouseButtonDown(0) )
			{
				//注意如果运行在mac平台上，Input.mousePosition有可能超出Screen范围
				UnityEngine.Vector3 mousePoint = m_camera.GetComponent<UnityEngine.Camera>().ScreenToWorldPoint(UnityEngine.Input.mousePosition);
				TileIndex tile = map.ClosestTileIndexFromWorld(mousePoint);
				// Same row*10000+column key as the object names and LastPos, so the clicked tile
				// maps straight to its occupant.
				int idx = tile.row * 10000 + tile.column;
				BaseObject val = null;
				if (Objects.TryGetValue(idx, out val))
				{
					RoleController rc = val as RoleController;
					if (rc != null)
					{
						rc.OnClick();
					}
				}
				//用道具购买车票的
				if (is_transfer)
				{
					if (this.CanTeleportPos(tile))
					{
						// Manhattan distance: from (5,5), tile (7,7) is 4 steps and allowed, while
						// (8,7) is 5 and refused.
						bool bflag = (UnityEngine.Mathf.Abs(tile.column - Pos.column) + UnityEngine.Mathf.Abs(tile.row - Pos.row)) <= 4;
						if (bflag)
						{
							// One item 51 is deducted and announced. Pos, LastPos and the player's
							// position then move together, and the close broadcast ends teleport
							// mode through OnHandleCloseFixedTransfer.
							GameData.Instance().DeductFromBag(51);
							EventKit.Broadcast<int>("Use_One_Props", 51);
							this.Pos = tile;
							GameData.Instance().LastPos = this.Pos.row * 10000 + this.Pos.column;
							var t = Main.transform;
							UnityEngine.Vector3 p = new UnityEngine.Vector3(0.5f + Pos.column, -0.5f - Pos.row, 0);
							Main.transform.localPosition = p;
							t.localPosition = p;
							Main.RefreshOrder(0);
							EventKit.Broadcast("Fixed_Transfer_Close");
						}
					}
				}

			}
			return false;
		}

		/// <summary>
		/// Neighbour lookups around Pos: left and right change the column, while up and down change
		/// the row, with up being row - 1.
		/// </summary>
		public Cell LeftTile()
		{
			Cell cell = Map.GetCell(Pos.row, Pos.column - 1);
			return cell;
		}

		public Cell RightTile()
		{
			Cell cell = Map.GetCell(Pos.row, Pos.column + 1);
			return cell;
		}

		public Cell UpTile()
		{
			Cell cell = Map.GetCell(Pos.row - 1, Pos.column);
			return cell;
		}

		public Cell DownTile()
		{
			Cell cell = Map.GetCell(Pos.row + 1, Pos.column);
			return cell;
		}

		public static bool GetInbattle()
		{
			return inBattle;
		}

		/// <summary>
		/// Walkable means the cell is non-null and not empty. Obstacles also block on floors up to
		/// 10000, but not above.
		/// </summary>
		public bool CheckTile(Cell cell)
		{
			if (cell == null)
			{
				return false;
			}
			//剧情关卡不能走到障碍 TerrainType.Obstacle
			if (GameData.Instance().Floor <= 10000 && cell.Terrain == TerrainType.Obstacle)
			{
				return false;
			}
			if (cell.Terrain == TerrainType.None)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Moves the player one tile: 1 right, 2 left, 3 up, 4 down, while other values keep the
		/// current tile. It returns false when the target is not walkable or its object's OnTrigger
		/// refuses. Otherwise it updates Pos, LastPos and the player's draw order, but it does not
		/// move the player's transform.
		/// </summary>
		public bool Step(int _dir)
		{
			TileIndex tile = Pos;
			switch (_dir)
			{
				case 1:
					Cell rt = RightTile();
					if (!CheckTile(rt))
					{
						return false;
					}
					tile.column = tile.column + 1;

					break;
				case 2:
					Cell lt = LeftTile();
					if (!CheckTile(lt))
					{
						return false;
					}
					tile.column = tile.column - 1;
				   
					break;
				case 3:
					Cell up = UpTile();
					if (!CheckTile(up))
					{
						return false;
					}
					tile.row = tile.row - 1;
				   
					break;
				case 4:
					Cell down = DownTile();
					if (!CheckTile(down))
					{
						return false;
					}
				   
					tile.row = tile.row + 1;
					break;
			}
			int idx = tile.row * 10000 + tile.column;
			var obj = FindMonster(idx);
			if (obj != null)
			{
				// The target cell is marked Broken before OnTrigger, even when the trigger refuses
				// entry. A later rebuild from the same Map then skips spawning a monster, chest or
				// buff there.
				Cell cell = Map.GetCell(tile.row, tile.column);
				if(cell != null)
				{
					cell.Broken = true;
				}
				if (!obj.OnTrigger(Main))
				{
					return false;
				}
			}
			
			this.Pos = tile;
			GameData.Instance().LastPos = this.Pos.row * 10000 + this.Pos.column;
			Main.RefreshOrder(0);
			return true;
		}
		/// <summary>
		/// Static, so GetInbattle works without an instance; it is true from StartLevel until
		/// OnExit.
		/// </summary>
		public static bool inBattle = false;

		/// <summary>
		/// Leaves the dungeon. It refills life and mana, calls GameData.Load(1) when tag is 0,
		/// clears the stored map, resets to floor 1 and saves. It then destroys this object, which
		/// runs OnDestroy and unsubscribes the handlers.
		/// </summary>
		void OnExit(int tag)
		{
			GameData.Instance().Data.CurLife = GameData.Instance().Data.Life;
			GameData.Instance().Data.CurMana = GameData.Instance().Data.Mana;

			if (tag == 0)
			{
				GameData.Load(1);
			}

			Map = null;
			GameData.Instance().Floor = 1;
			GameData.Instance().Save(0, true);
			UnityEngine.Object.Destroy(base.gameObject);
			inBattle = false;
		}

		/// <summary>
		/// Teleports the player to a random room cell from the walk cache, with row in x and column
		/// in y. Unity's integer Random.Range excludes the upper bound, so any index from 0 to
		/// count-1 can come up.
		/// </summary>
		private void OnHandleRandomTransfer()
		{
			int count = this._cache_walks.Count;
			int index = UnityEngine.Random.Range(0, count);
			int pos_r = (int)this._cache_walks[index].x;
			int pos_c = (int)this._cache_walks[index].y;
			TileIndex tile = this.Pos;
			tile.column = pos_c;
			tile.row = pos_r;
			Pos = tile;
			GameData.Instance().LastPos = this.Pos.row * 10000 + this.Pos.column;
			Main.transform.localPosition = new UnityEngine.Vector3(0.5f + Pos.column, -0.5f - Pos.row, 0);
			Main.RefreshOrder(0);
		}




		/// <summary>
		/// Every object spawned on this floor, stored under its Id and looked up by
		/// row*10000+column, a key that only stays unique while columns are below 10000.
		/// </summary>
		Dictionary<int, BaseObject> Objects = new Dictionary<int, BaseObject>();
		/// <summary>
		/// Room cells of the current story floor as (row, column); cleared by StartLevel before
		/// each build.
		/// </summary>
		List<UnityEngine.Vector2> _cache_walks = new List<UnityEngine.Vector2>();

		
		/// <summary>
		/// Inner mesh filter, kept so the next generation can destroy the previous floor's mesh.
		/// </summary>
		UnityEngine.MeshFilter mf;
		/// <summary>
		/// Theme wall name, set in BuildLevel before generation; it selects brushes and materials.
		/// </summary>
		string WallName = "Sea";
	}
}
