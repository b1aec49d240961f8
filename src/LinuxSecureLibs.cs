/*
 * Builds and verifies the tokens that the UDP listener accepts. A 12x12 table of two-character
 * cells is read along a row or column, picked by a row, column and direction, and reordered around
 * that position into a 24-character vector. The vector is framed as a 32-character line and
 * XOR-hex encoded with a shared static key. getSecureMatrix produces three such encoded lines from
 * the random sequence made in the constructor. DecryptText plus checkVector reverse a received
 * line and accept it only when the vector recomputed from the line's own position fields matches.
 */
using System;
using System.Collections;
using System.Net;            // DNS
using System.Net.NetworkInformation; // Ping
using System.Net.Sockets;  // remote traffic
using System.Security.Cryptography;
using System.IO;


namespace ADLinuxScanner
{
	public class LinuxSecureLibs
	{
		/// <summary>
		/// Side length of secureKeysMatrix and the bound of every loop, getVector call and random
		/// row or column index, so the table must keep this size.
		/// </summary>
		private static readonly int maxCount = 12;

		/// <summary>
		/// Cell values shared by generation and checking; checkVector recomputes vectors from this
		/// table, so both ends must hold identical contents.
		/// </summary>
		private static readonly string[,] secureKeysMatrix = new string[,] {
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" },
			{ "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00", "00" }
		};

		/// <summary>
		/// XOR key for CryptText and DecryptText; both lengthen it in place by doubling, which
		/// keeps the existing prefix, so earlier and later calls still line up index by index.
		/// </summary>
		private static string strKey = "CHANGE_ME_SECRET_KEY";
		/// <summary>
		/// Three rows of (row, column, direction) filled by generateUniqSeq; being static, each new
		/// instance overwrites the sequence every other instance sees.
		/// </summary>
		private static int[,] uniqSeq = new int[3,3];


		public LinuxSecureLibs()
		{
			generateUniqSeq();
		}


		public void printSecureMatrix()
		{
			Console.WriteLine("SECURITY MATRIX:");
			for(int row=0; row < maxCount; row++) {
				for(int col=0; col < maxCount; col++) {
					Console.Write("{0} ", secureKeysMatrix[row,col]);
				}
				Console.WriteLine();
			}
		}


		/// <summary>
		/// Expects the decrypted 32-character layout: chars 0-1 a tag, 2-25 the vector, then row,
		/// column and direction as two decimal digits each. It returns the tag when the recomputed
		/// vector equals the embedded one, otherwise an empty string. A wrong length, non-numeric
		/// fields, an out-of-range row or column, or a null line all end in the empty result, and
		/// the exceptions are logged at level 1.
		/// </summary>
		public static string checkVector(string line2check, ref DRARIRAHelpFunctions drariraFunc)
		{
			string retVal = "";

			try {
				if(line2check.Length == 32)
				{
					string tmp_rcvd = line2check.Substring(0,2);
					string tmp_crypt = line2check.Substring(2,24);

					int row = Convert.ToInt32( line2check.Substring(26,2) );
					int col = Convert.ToInt32( line2check.Substring(28,2) );
					int direction = Convert.ToInt32( line2check.Substring(30,2) );
					// A direction outside 0-3 yields an empty vector, which never equals the
					// 24-character field, so such lines are rejected.
					string tmp_generated = getVector(maxCount, row, col, direction);

					if(tmp_generated == tmp_crypt) {
						retVal = tmp_rcvd;
					}
				}
			} catch(Exception ex) {
				drariraFunc.write2log("ERROR in <checkVector>: " + ex.Message, 1);
			}

			return retVal;
		}


		/// <summary>
		/// Example for the sequence row (3, 7, 2): "00" + 24-character vector + "03" + "07" + "02"
		/// gives 32 characters, which CryptText turns into 64 hex digits, exactly the layout
		/// checkVector parses after DecryptText.
		/// </summary>
		public ArrayList getSecureMatrix()
		{
			ArrayList tmp = new ArrayList();

			for(int i=0; i<3; i++)
			{
				string tmpStr = "00";
				tmpStr += getVector(maxCount, uniqSeq[i,0], uniqSeq[i,1], uniqSeq[i,2]);
				tmpStr += getFormated(uniqSeq[i,0]) + getFormated(uniqSeq[i,1]) + getFormated(uniqSeq[i,2]);

				tmpStr = CryptText(tmpStr);
				tmp.Add(tmpStr);
			}
			return tmp;
		}


		/// <summary>
		/// Generates unique-sequence-matrix
		/// - exports: int [3,3]
		/// - function: getVector()
		/// - index: 0-11
		/// </summary>
		private void generateUniqSeq()
		{
			using(RandomNumberGenerator rand = RandomNumberGenerator.Create())
			{
				for(int row=0; row<3; row++)
				{
					for(int col=0; col<3; col++) {
						// Columns 0 and 1 index the table and so range 0-11; column 2 picks one of
						// the four directions getVector handles.
						if(col < 2) // ROW, COL
							uniqSeq[row,col] = getSecureNext(rand, maxCount);
						else // CROSSTYPE
							uniqSeq[row,col] = getSecureNext(rand, 4);
					}
				}
			}
		}


		/// <summary>
		/// Reduces a random 32-bit value modulo max, giving 0 to max-1; a max of 0 makes the modulo
		/// throw.
		/// </summary>
		private static int getSecureNext(RandomNumberGenerator rand, int max)
		{
			byte[] buffer = new byte[4];
			rand.GetBytes(buffer);
			return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)max);
		}


		public void printUniqSeq()
		{
			Console.WriteLine();
			Console.WriteLine("UNIQ Matrix:");
			for(int drariraRow=0; drariraRow < 3; drariraRow++) {
				for(int drariraCol=0; drariraCol < 3; drariraCol++) {
					Console.Write("{0} ", getFormated(uniqSeq[drariraRow,drariraCol]));
				}
				Console.WriteLine();
			}
			Console.WriteLine();
		}


		/// <summary>
		/// Left-pads single digits with one zero, e.g. 7 becomes "07" and 11 stays "11", keeping
		/// each position field two characters wide for checkVector's fixed offsets.
		/// </summary>
		private static string getFormated(int key) {
			string tmpRetStr = key.ToString();
			if(tmpRetStr.Length < 2) {
				tmpRetStr = "0" + key.ToString();
			}

			return tmpRetStr;
		}


		/// <summary>
		/// Generates conglomerate via cellXpos|cellYpos|direction
		/// </summary>
		/// <returns>The vector.</returns>
		/// <param name="maxCount">Max count.</param>
		/// <param name="xPos">X position.</param>
		/// <param name="yPos">Y position.</param>
		/// <param name="direction">Direction.</param>
		private static string getVector(int maxCount, int xPos, int yPos, int direction)
		{
			string retVal = "";

			// 0 = generateRowColumn	== COLUMN
			// 1 = generateRowRow		== ROW
			// 2 = generateCrossCols	== COLUMN
			// 3 = generateCrossRows	== ROW

			// get template1
			string[] vec1 = new string[maxCount];
			// Directions 0 and 2 read the column at yPos, 1 and 3 the row at xPos; any other value
			// leaves vec1 filled with nulls.
			switch(direction) {
				case 0: case 2:
					vec1 = getColumn(yPos, maxCount);
					break;
				case 1: case 3:
					vec1 = getRow(xPos, maxCount);
					break;
			}


			// open new vector
			string[] newVec = getNewVector(xPos, yPos, maxCount, direction, ref vec1);

			// printing new Vector
			for(int i=0; i<maxCount; i++) {
				// Twelve two-character cells concatenate to the 24 characters checkVector compares
				// against Substring(2,24).
				retVal += newVec[i];
			}

			return retVal.TrimEnd(new char[0]);
		}


		private static string[] getColumn(int tmpPos, int maxCount)
		{
			string[] retVal = new string[maxCount];

			for(int row=0; row<maxCount; row++) {
				retVal[row] = secureKeysMatrix[row,tmpPos];
			}

			return retVal;
		}


		private static string[] getRow(int tmpPos, int maxCount)
		{
			string[] retVal = new string[maxCount];

			for(int col=0; col<maxCount; col++) {
				retVal[col] = secureKeysMatrix[tmpPos,col];
			}

			return retVal;
		}


		/// <summary>
		/// Directions 0 and 1 reverse and rotate: with pivot p=2 of 12 the output is vector[2],
		/// [1], [0], then [11] down to [3]. Directions 2 and 3 rotate left by p: for p=2 the output
		/// is vector[2] to [11], then [0], [1]. Directions 0 and 2 pivot on the row position, 1 and
		/// 3 on the column position.
		/// </summary>
		private static string[] getNewVector(int tmpXPos, int tmpYPos, int maxCount, int direction, ref string[] vector)
		{
			string[] newVec = new string[maxCount];
			int offset = 1; // Offset means: I read the passed value [vector @ index==maxCount-1] @ pos 0
			int tmpPos = 0;

			//directions: [ 0: r2d | 1: c2d | 2: r2u | 3: c2u ]]
			try {
				// 0 CNT <row_down>
				if (direction == 0) {
					tmpPos = tmpXPos; // this.row
					for (int i=maxCount-1; i>=0; i--) {
						if(i > tmpPos) { // 11 > 2
							newVec[tmpPos+offset] = vector[i];
							offset++;
						} else {
							newVec[tmpPos-i] = vector[i];
						}
					}
				}

				// 1 CNT <col_down>
				if (direction == 1) {
					tmpPos = tmpYPos; // this.col
					for (int i=maxCount-1; i>=0; i--) {
						if(i > tmpPos) { // 11 > 2
							newVec[tmpPos+offset] = vector[i];
							offset++;
						} else {
							newVec[tmpPos-i] = vector[i];
						}
					}
				}

				// 2 CNT <row_up>
				if (direction == 2) {
					tmpPos = tmpXPos;

					for (int i=0; i < maxCount; i++) {
						if(i < tmpPos) { // 1 < 2              ; maxcount - this.row + offset - 1
							newVec[maxCount - tmpPos + offset -1] = vector[i];
							offset++;
						} else {
							newVec[i-tmpPos] = vector[i];
						}
					}
				}

				// 3 CNT <col_up>
				if (direction == 3) {
					tmpPos = tmpYPos;

					for (int i=0; i < maxCount; i++) {
						if(i < tmpPos) { // 1 < 2              ; maxcount - this.col + offset - 1
							newVec[maxCount - tmpPos + offset -1] = vector[i];
							offset++;
						} else {
							newVec[i-tmpPos] = vector[i];
						}
					}
				}
			} catch {
				// An index outside newVec makes the input order come back unchanged instead of
				// throwing.
				newVec = vector;
			}

			return newVec;
		}


		/// <summary>
		/// Each character is XORed with the key character at the same index and written as
		/// uppercase hex padded to two digits, so a 32-character line yields 64 digits; any
		/// exception returns the input unchanged.
		/// </summary>
		private static string CryptText(string CodePwd)
		{
			if (CodePwd == null) {
				return null;
			}

			while (CodePwd.Length > strKey.Length) {
				strKey += strKey;
			}

			int intSecKey;
			int intConvert;

			string varString = "";
			string retVal = "";
			try {
				for (int i = 0; i <= CodePwd.Length - 1; i++)
				{
					intSecKey = Convert.ToChar(strKey.Substring(i, 1).ToString());
					intConvert = Convert.ToChar(CodePwd.Substring(i, 1).ToString());
					varString = string.Format("{0:X}", intSecKey ^ intConvert);
					if (varString.Length == 1)
						varString = "0" + varString;

					retVal += varString;
				}
			} catch {
				retVal = CodePwd.ToString();
			}

			return retVal.ToString();
		}


		/// <summary>
		/// Reads two hex digits per step while key index j advances once per pair, matching
		/// CryptText's per-character index. An odd length makes the last Substring throw, and any
		/// exception returns the input as it came.
		/// </summary>
		public static string DecryptText(string CodePwd)
		{
			if (CodePwd == null) {
				return null;
			}

			while (CodePwd.Length > strKey.Length) {
				strKey += strKey;
			}

			int intSecKey;
			int intConvert;
			string varString = "";
			int j = 0;
			try {
				for (int i = 0; i <= CodePwd.Length - 1; i += 2)
				{
					intSecKey = Convert.ToChar(strKey.Substring(j, 1).ToString());
					intConvert = Convert.ToInt16(CodePwd.Substring(i, 2).ToString(),16 );
					varString += Convert.ToChar(intSecKey ^ intConvert).ToString();
					j++;
				}
			} catch {
				varString = CodePwd.ToString();
			}

			// Text under three characters cannot carry the three-character marker at both ends, so
			// it is returned as decoded.
			if (varString.Length < 3)
				return varString.ToString();

			// When the same three-character marker both opens and closes the text, both copies are
			// stripped before returning.
			if(varString.Substring(0,3).Equals("úúú") & varString.Substring(varString.Length-3,3).Equals("úúú"))
			{
				// Tag is OLD
				return varString.Substring(3, varString.Length-6).ToString();
			} else {
				return varString.ToString();
			}
		}
	}
}
