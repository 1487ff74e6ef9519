/*
 * Holds a tile map as a grid of cells with sixteen height levels and draws it in isometric
 * projection with DxLib. The constructor sizes Data with one row per cell and one column per
 * level, all set to zero. Draw walks the levels from the bottom up, then the cells around the view
 * centre, and looks up each cell's image handle in hMapChip by the index stored in Data. The
 * cursor cell gets the cursor image overlaid at half alpha.
 */
using DxLibDLL;
using System.Collections;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace MapEditor4WELNOVO
{
	class Map
	{
		public int ClientWidth;
		public int ClientHeight;
		public string FileName;
		
		public int ID;
		
		public int Width;
		public int Height;
		public int CursorX;
		public int CursorY;
		
		public int ViewX;
		public int ViewY;
		public int ViewWidth;
		public int ViewHeight;
		public bool ShowCursor;
		
		public int hCursor;
		
		public ArrayList hMapChip;
		public int MaxLevel;
		public int CurrentLevel;
		public int[,] Data;
		
		public Map() : this(20, 20, 0, "new_map.xml") {}
		public Map(int width, int height, int id, string file_name) {
			ClientWidth = 800;
			ClientHeight = 600;
			
			ID = id;
			
			Width = width;
			Height = height;
			FileName = file_name;
			CursorX = 0;
			CursorY = 0;
			
			ViewX = Width / 2;
			ViewY = Height / 2;
			ViewWidth = 13;
			ViewHeight = 13;
			ShowCursor = true;
			
			MaxLevel = 16;
			CurrentLevel = 0;
			// Cell (x, y) is row y * Width + x; on a 20-wide map, (3, 2) is row 43.
			Data = new int[Width * Height, MaxLevel];
			for (int i = 0; i < MaxLevel; i++) {
				for (int j = 0; j < Width * Height; j++) {
					Data[j, i] = 0;
				}
			}
			
			hMapChip = new ArrayList();
		}
		
		public void Draw() {
			int x0 = ClientWidth / 2 - 16 + 74;
			int y0 = ClientHeight / 2 - 12 + 56;
			
			int x, y;
			bool cursor_is_drawn = false;
			
			// With HeightCut set, levels above CurrentLevel are not drawn.
			for (int i = 0; i <= (Game.HeightCut ? CurrentLevel : MaxLevel - 1); i++) {
				for (int j = -ViewHeight; j <= ViewHeight; j++) {
					for (int k = -ViewWidth; k <= ViewWidth; k++) {
						int grp_x = ViewX + k;
						int grp_y = ViewY + j;
						
						int grp;
						if (grp_x < 0 || grp_x >= Width || grp_y < 0 || grp_y >= Height) continue;
						// Zero marks an empty cell, drawn only as chip 0 on the current level when
						// Mesh is on.
						if (Data[grp_y * Width + grp_x, i] == 0) {
							if (Game.Mesh == true && i == CurrentLevel) {
								grp = (int)hMapChip[0];
							} else continue;
						} else {
							grp = (int)hMapChip[Data[grp_y * Width + grp_x, i]];
						}
						
						x = x0 + k * 16 + j * -16;
						// Each level raises the tile 4 pixels, so level 2 is drawn 8 pixels
						// higher.
						y = y0 + k * 12 + j * 12 - i * 4;
						if (!cursor_is_drawn && (grp_x == CursorX) && (grp_y == CursorY) && (i == CurrentLevel)) {
							DX.DrawGraph(x, y, grp, DX.TRUE);
							DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 128);
							DX.DrawGraph(x, y, hCursor, DX.TRUE);
							DX.SetDrawBlendMode(DX.DX_BLENDMODE_ALPHA, 255);
							cursor_is_drawn = true;
						} else {
							DX.DrawGraph(x, y, grp, DX.TRUE);
						}
					}
				}
			}
		}
		
		public void Paint(int x, int y, int val, int target) {
		}
	}
}
