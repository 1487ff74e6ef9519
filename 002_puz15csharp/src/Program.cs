/*
 * Runs a 15-puzzle in a DX Library window: a 4x4 board of 120-pixel tiles cut from one image is
 * shuffled, and the arrow keys slide tiles until Escape is pressed. Main keeps all state in
 * locals. p maps each board cell to a tile image, and freeIndex marks the empty cell. flag, pFirst
 * and flagMoveEnd gate input so that one key press makes one move followed by a 16-frame slide.
 * ChgRnd shuffles p before the loop, and each frame DrawNumber draws every cell except the empty
 * one, adding the per-cell slide offsets.
 */
using System;
using DxLibDLL;

namespace puz15csharp
{
	class Program
	{
		const int FLAG_ON = 1;
		const int FLAG_OFF = 0;
		const int PUSH_NON = 0;
		const int PUSH_UP = 1;
		const int PUSH_DOWN = 2;
		const int PUSH_RIGHT = 3;
		const int PUSH_LEFT = 4;
		const int PIECE = 15;
		const int PIC_SIZE = 120;
		const int DRAW_PIC_X = 0;
		const int DRAW_PIC_Y = 0;
		const int ANIME_SPEED = 15;
		const string CHG_EXTENSION = "zip";
		// 画像ファイル
		const string PIC_01 = @"img\piece.jpg";
		// タイトルバー
		const string PG_TITLE = "C#で15パズル";


		static void Main(string[] args)
		{
			// ＤＸライブラリ初期化処理
			PgInit();

			if (DX.DxLib_Init() == -1)
			{
				return;         // エラーが起きたら直ちに終了
			}
			int pFirst = FLAG_OFF;
			int pushDirection = PUSH_NON;
			// p[cell] holds the image index drawn in that cell; freeIndex is the empty cell,
			// starting at 15 (bottom right).
			int[] p           = new int[16];
			int[] nextMove_X  = new int[16];
			int[] nextMove_Y  = new int[16];
			int[] pic         = new int[16];
			// p[15] starts as 15, and every swap carries the empty cell's value along with
			// freeIndex, so p[freeIndex] stays 15 and image 15 is never drawn.
			int freeIndex    = PIECE;
			int nextIndex    = 0;
			int nextMove     = 0;
			int white        = DX.GetColor( 255, 255, 255);
			// flag turns ON after a swap and only returns to OFF on a frame with no arrow key held
			// and no slide running, so holding a key makes a single move.
			int flag          = FLAG_OFF;
			int flagMoveEnd   = FLAG_OFF;
			int timeFirst,timeEnd;
			int moveCount = 0;
			int k ;

			int loopAnime = 0;

			// 起動してからの時間取得
			timeFirst = DX.GetNowCount();

			// 番号の初期化
			for( int i = 0; i <= 15; i++)
			{
				p[i] = i;
			}

			// 初期配置
			ChgRnd( ref freeIndex , ref p );

			// アーカイブファイル名指定
			DX.SetDXArchiveExtension( CHG_EXTENSION );
			// アーカイブから画像読み込み(分割画像)
			DX.LoadDivGraph( PIC_01 , 16 ,  4 , 4 , PIC_SIZE , PIC_SIZE , out pic[0] );

			// 画面を表示し続ける
			while( DX.CheckHitKey( DX.KEY_INPUT_ESCAPE ) == FLAG_OFF )
			{
				if( ( DX.CheckHitKey( DX.KEY_INPUT_LEFT ) == FLAG_ON ) && ( flagMoveEnd  == FLAG_OFF ) )
				{
					// Left pulls the tile to the right of the gap into it. A remainder of 0 means
					// the gap is in the right column; for example, freeIndex 3 gives 4, which is
					// on the next row, so the key is ignored.
					nextIndex = freeIndex + 1;
					if( nextIndex % 4 != 0 )       // 0以上４以下の数にした時に０以外だとｘの値に＋があるのでアニメーション
					{
						pFirst = FLAG_ON;
						pushDirection = PUSH_LEFT;
						// nextMove is the old empty cell, which holds the moving tile after the
						// swap below, so the slide offset is stored under that cell.
						nextMove   = freeIndex;
					}
				}
				else if( ( DX.CheckHitKey( DX.KEY_INPUT_RIGHT ) == FLAG_ON ) && ( flagMoveEnd  == FLAG_OFF )  )
				{
					nextIndex = freeIndex - 1;
					// Checks the empty cell itself, since freeIndex - 1 would wrap to the row
					// above when freeIndex is at the left edge.
					if( freeIndex % 4 != 0 )
					{
						pFirst = FLAG_ON;
						pushDirection = PUSH_RIGHT;
						nextMove   = freeIndex;
					}
				}
				else if( ( DX.CheckHitKey( DX.KEY_INPUT_UP ) == FLAG_ON ) && ( flagMoveEnd  == FLAG_OFF ) )
				{
					// Up pulls the tile below the gap into it; a value above 15 means the gap is
					// in the bottom row.
					nextIndex = freeIndex + 4;
					if( nextIndex <= 15 && nextIndex > 0 )
					{
						pFirst = FLAG_ON;
						pushDirection = PUSH_UP;
						nextMove   = freeIndex;
					}
				}
				else if( ( DX.CheckHitKey( DX.KEY_INPUT_DOWN ) == FLAG_ON ) && ( flagMoveEnd  == FLAG_OFF )  )
				{
					nextIndex = freeIndex - 4;
					if( nextIndex >= 0 )
					{
						pFirst = FLAG_ON;
						pushDirection = PUSH_DOWN;
						nextMove   = freeIndex;
					}
				}
				else if( flagMoveEnd == FLAG_OFF )
				{
					flag = FLAG_OFF;
				}

				// Runs on the frame a move is accepted and on every later frame while flagMoveEnd
				// is ON; the key branches above are skipped until the slide ends.
				if( ( pFirst == FLAG_ON && flag == FLAG_OFF ) || flagMoveEnd == FLAG_ON )
				{
					switch( pushDirection )
					{
						case PUSH_LEFT:
							// The tile starts one cell to the right of its new cell and closes in
							// 8 pixels a frame; for example, loopAnime 5 gives 120 - 40 = 80.
							nextMove_X[nextMove] = PIC_SIZE - 8 * loopAnime;
							flagMoveEnd = FLAG_ON;
						break;

						case PUSH_RIGHT:
							nextMove_X[nextMove] = -PIC_SIZE + 8 * loopAnime;     // -120から始めて　8を　15回足して結果０を格納
							flagMoveEnd = FLAG_ON;
						break;

						case PUSH_UP:
							nextMove_Y[nextMove] = PIC_SIZE - 8 * loopAnime;
							flagMoveEnd = FLAG_ON;
						break;

						case PUSH_DOWN:
							nextMove_Y[nextMove] = -PIC_SIZE + 8 * loopAnime;
							flagMoveEnd = FLAG_ON;
						break;
					}

					// The animation moves 8 pixels a frame, so the offset goes 120, 112, ... down
					// to 0; once it reaches 15 all offsets are reset, keys are read again and the
					// next slide starts again at 120.
					if( ANIME_SPEED == loopAnime )
					{
						loopAnime = 0;
						flagMoveEnd = FLAG_OFF;

						for( k = 0; k <= 15; k ++)
						{
							nextMove_X[k] = 0;
							nextMove_Y[k] = 0;
						}
					}
					else
					{
						loopAnime++;
					}
				}

				// 入れ替える処理
				if( ( pFirst == FLAG_ON && flag == FLAG_OFF ) )
				{
					// Runs after the offset is set in the same frame, so the tile is drawn in its
					// new cell but shifted back to where it came from.
					Swap( ref p[ freeIndex ], ref p[ nextIndex ] );
					freeIndex = nextIndex;
					moveCount++;
					flag = FLAG_ON;                    // 入れ替えフラグ
				}

				DrawNumber( freeIndex , p , pic, nextMove_X , nextMove_Y);

				// 時間計測
				timeEnd = DX.GetNowCount() - timeFirst;
				// timeEnd counts milliseconds since start; the next line uses integer division, so
				// 2500 shows as 2.
				DX.DrawString( 480 , 0 , timeEnd  + "ミリ秒経過" , white );                          // 前に入れたミリ秒が今時間との差でアウト
				// 経過時間をミリ秒から秒にする 1000で秒　
				DX.DrawString( 480, 30 , (timeEnd / 1000)  + "秒経過" , white );
				DX.DrawString( 480 , 100 , moveCount + "回動かしました" , white);

				// pFirstを初期化 画像の移動を行うPUSH用
				pFirst = FLAG_OFF;

				DX.ScreenFlip();

				// メッセージ処理で閉じられない為の処理
				if( DX.ProcessMessage() != FLAG_OFF )
				{
					break;
				}

				// 画面消去
				if( DX.ClearDrawScreen() != FLAG_OFF )
				{
					return;
				}

			}

			// ＤＸライブラリの後始末
			DX.DxLib_End();
		}

		// ＤＸライブラリ初期化処理
		static void PgInit()
		{
			// ウインドウモードに設定
			DX.ChangeWindowMode( FLAG_ON );

			// タイトルバーの入力
			DX.SetMainWindowText( PG_TITLE );

			// ログファイルを出力なし
			DX.SetOutApplicationLogValidFlag( FLAG_OFF );

			// 裏画面を描画してから表画面を出す
			DX.SetDrawScreen( DX.DX_SCREEN_BACK );
		}

		// 軸入れ替え用
		static void Swap( ref int a , ref int b )
		{
			int temp = a;
			a = b;
			b = temp;
		}

		static void DrawNumber(int freeIndex , int[] p , int[] pic , int[] pMoveX , int[] pMoveY)
		{
			int x,y;

			for( int i = 0; i <= 15 ; i++ )
			{
				if( i != freeIndex )
				{
					// The column is i % 4 and the row is i / 4; for example, cell 6 with no offset
					// is drawn at (240, 120).
					x = i % 4 * PIC_SIZE + pMoveX[i];
					y = i / 4 * PIC_SIZE + pMoveY[i];
					DX.DrawGraph( x , y , pic[p[i]] , DX.TRUE);
				}
			}
		}

		static void ChgRnd(ref int freeIndex , ref int[] p)
		{
			int limit = FLAG_OFF;
			int pTemp = 0;
			int rnd_Time;
			int rnd_Num;

			rnd_Time = Environment.TickCount;

			// Each pass seeds a new Random from the tick count plus the pass number. A result of
			// 0, or a move off the board, leaves the board unchanged, so at most 500 slides
			// happen. Every change is a legal slide from the solved order, so the result stays
			// solvable.
			for( int i = 0 ; i < 500 ; i++)
			{
				System.Random r = new Random( rnd_Time++ );
				rnd_Num = r.Next( 0 , 5 );
				switch(rnd_Num)
				{
					case 1:
						pTemp = freeIndex + 1;
						if( pTemp % 4 != 0)
						{
							limit = FLAG_ON;
						}
					break;
					case 2:
						pTemp = freeIndex - 1;
						if( freeIndex % 4 != 0)
						{
							limit = FLAG_ON;
						}
					break;
					case 3:
						pTemp = freeIndex + 4;
						if( pTemp <= PIECE && pTemp > 0)
						{
							limit = FLAG_ON;
						}
					break;
					case 4:
						pTemp = freeIndex - 4;
						if( pTemp >= 0)
						{
							limit = FLAG_ON;
						}
					break;
				}
				if( limit == FLAG_ON )
				{
					Swap( ref p[freeIndex] , ref p[pTemp] );
					freeIndex = pTemp;
					limit = FLAG_OFF;
				}
			}
		}
	}
}
