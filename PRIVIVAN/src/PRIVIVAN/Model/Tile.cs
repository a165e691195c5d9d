/*
 * A grid cell of the battle board, with flags for obstacle, sight block and standing character
 * that decide Passable and Seethrough. FindNeighbours must run after the board dictionary is
 * complete, to store the up to eight existing surrounding tiles. Neighbours then filters them for
 * pathfinding: an orthogonal step needs only a passable target, while a diagonal step also needs
 * at least one of the two tiles beside the corner to be passable.
 */
using System.Collections.Generic;
using UnityEngine;


namespace PRIVIVAN.Model
{
    public class Tile: IHasNeighbours
    {
        public Point LocationStraight;
		public bool hasObstacle;
		public bool hasSightblock;
		public bool hasCharacter;
		
		public int X { get { return this.LocationStraight.X; }}
		public int Y { get { return this.LocationStraight.Y; }}
		
		/// <summary>
		/// the height of the tile center as defined by the used 3d object
		/// </summary>
		/// <value> The elevation.</value>
		public float elevation { get; set; }
		
		public bool Passable { 
			get  {
				return (!hasObstacle && !hasCharacter);
			}
		}
		
		public bool Seethrough {
			get { return (!hasSightblock && !hasCharacter); }
		}

        public System.Collections.IEnumerable AllNeighbours { get; set; }

        public System.Collections.IEnumerable Neighbours
        {
            get
            {
                List<Tile> passableNeighbours = new List<Tile>();
				// The cast expects the List<Tile> stored by FindNeighbours; before that call
				// AllNeighbours is null and the loop throws.
				var allnb = (List<Tile>)this.AllNeighbours;
                foreach (Tile n in allnb)
                {
                    if (n.Passable)
                    {
                        // A Manhattan distance of 1 means an orthogonal step; any other neighbour
                        // is diagonal.
                        if (Mathf.Abs(n.LocationStraight.X - this.LocationStraight.X) + Mathf.Abs(n.LocationStraight.Y - this.LocationStraight.Y) == 1)
                            passableNeighbours.Add(n);
                        else
                        {
                            //diagonal neighbour check
                            Tile check1 = null;
                            Tile check2 = null;
							
                            foreach (Tile checknb in allnb)
                            {
                                if (checknb.LocationStraight.X == n.LocationStraight.X && checknb.LocationStraight.Y == this.LocationStraight.Y)
                                {
                                    check1 = checknb;
                                    break;
                                }
                            }
                            foreach (Tile checknb in allnb)
                            {
                                if (checknb.LocationStraight.Y == n.LocationStraight.Y && checknb.LocationStraight.X == this.LocationStraight.X)
                                {
                                    check2 = checknb;
                                    break;
                                }
                            }
                        // From (0,0) to (1,1), check1 is (1,0) and check2 is (0,1). If either is
                        // off the board the diagonal is dropped, and if both are blocked the
                        // corner cannot be cut.
                        if (check1 != null && check2 != null)
						{
                            if (check1.Passable || check2.Passable)
                            {
                                passableNeighbours.Add(n);
                            }
						}
                        }

                    }
                }


                return passableNeighbours;
            }
        }

        /// <summary>
        /// Only the obstacle flag is set here; character and sight flags start false, and
        /// AllNeighbours stays null until FindNeighbours runs.
        /// </summary>
        public Tile(int _x, int _y, bool free)
        {
            this.LocationStraight = new Point(_x, _y);
            this.hasObstacle = !free;
        }
		
		/// <summary>
		/// Builds a fresh list of the eight surrounding offsets on each access, going around the
		/// cell.
		/// </summary>
		public static List<Point> NeighbourShift 
		{
			get
			{
				return new List<Point>() {new Point(0,1), new Point(1,1), new Point(1,0),
				new Point(1,-1), new Point(0, -1), new Point(-1,-1), new Point(-1,0), new Point(-1,1)};
			}
		}

        public override string ToString()
        {
            return string.Format("Tile({0}, {1})", X, Y);
        }

        public void FindNeighbours(Dictionary<Point, Tile> Board)
        {
            List<Tile> neighbours = new List<Tile>();
            foreach (Point nb in NeighbourShift)
            {
                int nbx = this.X + nb.X;
                int nby = this.Y + nb.Y;
                Point checkpt = new Point(nbx, nby);
                // Offsets outside the board are skipped, so edge tiles get fewer than eight
                // neighbours.
                if (Board.ContainsKey(checkpt))
                    neighbours.Add(Board[checkpt]);
            }
            this.AllNeighbours = neighbours;
        }
    }
}
