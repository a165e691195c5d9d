/*
 * Tracks a map made of nine pieces, which pieces are owned and whether a false piece was received.
 * The quest counts as started once either is true.
 */
using System;
using UnityEngine;
using System.Xml.Serialization;

namespace PRIVIVAN.Model
{
	// part of the treasure hunt system ("Schatzsuche" or "Schatzkarten")
	public class SchickmapState
    {
		public bool[] hasMappart;
		public bool hasFalsePiece;

		public SchickmapState()
        {
			hasMappart = new bool[9];
			for (int i = 0; i < 9; i++)
            {
				hasMappart[i] = false;
			}
        }

        /// <summary>
        /// Draws indexes 0 to 8 until an unowned one comes up. The check on the piece count keeps
        /// this loop from running forever once all nine are owned.
        /// </summary>
        public void addRandomPiece()
        {
            if (gotPieces < 9) {
				int idx;
				do {
					idx = UnityEngine.Random.Range(0,9);
				} while(hasMappart[idx]);
				hasMappart[idx] = true;
			}
        }

		public void setFalsePiece() {
			hasFalsePiece = true;
		}

		public int gotPieces {
			get {
				int sum = 0;
				for (int i = 0; i < 9; i++) {
					if (hasMappart[i])
						sum += 1;
				}
				return sum;
			}
		}

		public bool started {
			get {
				return gotPieces > 0 || hasFalsePiece;
			}
		}

	}
} // ns PRIVIVAN.Model
