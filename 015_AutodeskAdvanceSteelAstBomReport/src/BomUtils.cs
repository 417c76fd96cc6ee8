/*
 * Provides static helpers for the BOM report: comparers for values and rows of sort keys, in-place
 * quicksorts built on them, per-process temp file paths, small string checks and prompt
 * substitution. The comparers use a reversed sign convention: 1 means the first argument goes
 * before the second, -1 after, 0 a tie. The quicksorts read their sort settings from static fields
 * (BomItem.SPSorting or DSorting, BomMainPart.MPSorting), so those must be set before sorting.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace Autodesk.AdvanceSteel.AstBomReport
{
  public static class BomUtils
  {
    public static System.Globalization.NumberFormatInfo m_OriginalNumberFormat;
    private static bool m_bAutomaticTests = false;
    private static bool m_bRunSilent = false;

    public static bool AutomaticTests { get => m_bAutomaticTests; set => m_bAutomaticTests = value; }
    public static bool RunSilent { get => m_bRunSilent; set => m_bRunSilent = value; }

    /// <summary>
    /// The name indexer of XmlAttributeCollection returns null when no attribute has that name.
    /// </summary>
    public static System.Xml.XmlAttribute FindAttributeByName(System.Xml.XmlAttributeCollection listNodes, string nodeName)
        {
          return listNodes[nodeName];
        }

        /// <summary>
        /// Example: isLower(2, 5, true) keeps its starting 1, so 2 goes first; isLower(5, 2, true)
        /// gives -1. With bSortUp false the sign flips, which matches CompareTo's sign.
        /// </summary>
        public static int isLower(double d1, double d2, bool bSortUp)
        {
          int nR = 1;

          if (System.Object.Equals(d1, d2))
          {
            nR = 0;
          }
          else if (d1 > d2)
          {
            nR = -1;
          }

          if (!bSortUp)
          {
            nR = -nR;
          }

          return nR;
        }

        /// <summary>
        /// Natural-order comparison. Each string is cut into runs of digits or non-digits, and runs
        /// at the same position are compared: digit runs as long integers, other runs as strings.
        /// Example, ascending "A9" against "A10": the "A" runs tie, then 9 against 10 gives
        /// CompareTo -1, which is negated to 1, so "A9" goes first.
        /// </summary>
        public static int isLower(string s1, string s2, bool bSortUp)
        {
          // Empty strings are ranked before bSortUp is read, so an empty string goes after a
          // filled one in either direction.
          if (string.IsNullOrEmpty(s1) && string.IsNullOrEmpty(s2))
          {
            return 0;
          }

          if (string.IsNullOrEmpty(s1))
          {
            return -1;
          }

          if (string.IsNullOrEmpty(s2))
          {
            return 1;
          }

          if (s1 == s2)
          {
            return 0;
          }

          int n1 = s1.Length;
          int n2 = s2.Length;
          int i1 = 0;
          int i2 = 0;
          // A lone "-" ranks like an empty string, after everything else, whatever bSortUp is.
          if (1 == n1)
          {
            if (s1 == "-")
              return -1;
          }
          if (1 == n2)
          {
            if (s2 == "-")
              return 1;
          }
          while (1 == 1)
          {
            char c1 = s1[i1];
            char c2 = s2[i2];
            char[] sc1 = new char[n1];
            int i1s1 = 0;
            char[] sc2 = new char[n2];
            int i1s2 = 0;
            // Collects characters while each has the same digit-or-not kind as the run's first
            // one. The loop leaves i1 on the first character of the next run.
            do
            {
              sc1[i1s1++] = c1;
              i1++;
              if (i1 >= n1) break;
              c1 = s1[i1];
            } while (char.IsDigit(c1) == char.IsDigit(sc1[0]));
            do
            {
              sc2[i1s2++] = c2;
              i2++;
              if (i2 >= n2) break;
              c2 = s2[i2];
            } while (char.IsDigit(c2) == char.IsDigit(sc2[0]));
            string str1 = new string(sc1);
            string str2 = new string(sc2);
            int nR;
            if (char.IsDigit(sc1[0]) && char.IsDigit(sc2[0]))
            {
              long numb1 = 0;
              long numb2 = 0;
              long.TryParse(str1, out numb1);
              long.TryParse(str2, out numb2);
              nR = numb1.CompareTo(numb2);
            }
            else
            {
              nR = str1.CompareTo(str2);
            }
            // The first differing run decides. For ascending order the CompareTo sign is negated
            // to fit the reversed convention.
            if (nR != 0)
            {
              if (bSortUp)
              {
                return -nR;
              }
              else
              {
                return nR;
              }
            }
            if (i1 >= n1 || i2 >= n2)
            {
              break;
            }
          }
          // With equal prefixes the length decides, and ascending order puts the shorter string
          // first. Example: "A1" against "A1B" gives 3 - 2 = 1. Only the sign of the length
          // difference is returned, so the result is 1, -1 or 0.
          if (bSortUp)
          {
            return Math.Sign(n2 - n1);
          }
          else
          {
            return Math.Sign(n1 - n2);
          }
        }

        /// <summary>
        /// Compares two rows of sort keys column by column and uses the given sorting's SortType
        /// and SortDirection for each column; the first column that differs decides, with 1 meaning
        /// s1 goes first. SortType and SortDirection need an entry for every column index that is
        /// compared.
        /// </summary>
        public static int BomItemIsLower(string[] s1, string[] s2, BomSorting sorting)
        {
          int nR = 1;
          int uPos = 0;
          if (s1 == null && s2 == null)
          {
            nR = 0;
          }
          else if (s1 == null)
          {
            nR = -1;
          }
          else if (s2 == null)
          {
            nR = 1;
          }
          else
          {
            int n1 = s1.Length;
            int n2 = s2.Length;
            int nMax = n1;
            if (n2 < n1)
            {
              nMax = n2;
            }
            nR = 0;
            // This length result survives only when the shorter row has no columns. Otherwise
            // every pass of the loop below overwrites nR, so rows that are equal over their shared
            // columns give 0.
            if (n1 != n2)
            {
              if (n1 < n2)
              {
                nR = 1;
              }
              else
              {
                nR = -1;
              }
            }
            for (int iPos = 0; iPos < nMax; ++iPos)
            {
              string ss1 = s1[iPos];
              string ss2 = s2[iPos];
              if (!string.IsNullOrEmpty(ss1) && !string.IsNullOrEmpty(ss2))
              {
                // With bSortUp false, isLower already returns the unflipped sign, so the extra
                // negation for kDown gives the same nR as kUp (a lone "-" aside). Each column is
                // ranked ascending here, and the direction is applied once, after the loop.
                if (sorting.SortType[iPos] == eSortType.kAlphaNumeric)
                {
                  nR = BomUtils.isLower(ss1, ss2, sorting.SortDirection[iPos] == eSortingDirection.kUp);
                  if (sorting.SortDirection[iPos] == eSortingDirection.kDown)
                  {
                    nR = -nR;
                  }
                }
                else if (sorting.SortType[iPos] == eSortType.kNumericOnly)
                {
                  double coef1 = 0.0;
                  double coef2 = 0.0;
                  double.TryParse(ss1, out coef1);
                  double.TryParse(ss2, out coef2);
                  nR = BomUtils.isLower(coef1, coef2, sorting.SortDirection[iPos] == eSortingDirection.kUp);
                  if (sorting.SortDirection[iPos] == eSortingDirection.kDown)
                  {
                    nR = -nR;
                  }
                }
                else
                {
                  // Other sort types use a plain culture-aware string comparison, mapped onto the
                  // reversed convention.
                  int nRes = ss1.CompareTo(ss2);
                  if (nRes > 0)
                  {
                    nR = -1;
                  }
                  else if (nRes < 0)
                  {
                    nR = 1;
                  }
                  else
                  {
                    nR = 0;
                  }
                }
              }
              else // strings are null or empty
              {
                // Empty keys rank after filled ones before the direction is applied, so under
                // kDown they end up first.
                if (string.IsNullOrEmpty(ss1) && string.IsNullOrEmpty(ss2))
                {
                  nR = 0;
                }
                else if (string.IsNullOrEmpty(ss1))
                {
                  nR = -1;
                }
                else //IsNullOrEmpty(ss2) is true
                {
                  nR = 1;
                }
              }

              //Code can be exited as soon as nR != 0
              if (nR != 0)
              {
                uPos = iPos;
                break; //exits for loop after the first differing comparison
              }
            }
          }

          //Correct the sorting direction
          if (uPos < sorting.SortDirection.Count)
            if (sorting.SortDirection[uPos] == eSortingDirection.kDown)
              nR = -nR;

          // The direction step above uses uPos, which stays 0 when no column differed or a row was
          // null. So for a null row, kDown on column 0 moves the null row first.
          return nR;
        }

        /// <summary>
        /// Sorts the inclusive range startPos..endPos in place with Hoare partitioning around the
        /// middle element's key. bUseSPSorting true picks BomItem.SPSorting and false picks
        /// DSorting, which is the opposite flag sense from QSortBomItems.
        /// </summary>
        public static void QSortBomLogicGroupDetailDrawings(System.Collections.ArrayList srcArray, int startPos, int endPos, bool bUseSPSorting)
        {
          int i = startPos;
          int j = endPos;

          // Ranges of zero or one element end here, as does an empty list passed with endPos -1.
          if (i >= j)
          {
            return;
          }

          // The pivot is read once as a key value, so later swaps do not change what the scans
          // compare against.
          var sortArrayMiddle = ((BomLogicGroupDetailDrawing)srcArray[(startPos + endPos) / 2]).DetailDrawing.strLexSort;
          var sorting = BomItem.SPSorting;
          if (!bUseSPSorting) sorting = BomItem.DSorting;
          do
          {
            while (BomItemIsLower(((BomLogicGroupDetailDrawing)srcArray[i]).DetailDrawing.strLexSort, sortArrayMiddle, sorting) == 1) i++;
            while (BomItemIsLower(((BomLogicGroupDetailDrawing)srcArray[j]).DetailDrawing.strLexSort, sortArrayMiddle, sorting) == -1) j--;
            // Swaps a pair that sits on the wrong sides of the pivot and steps past both. When the
            // loop ends, startPos..j and i..endPos are the parts still to sort.
            if (i <= j)
            {
              BomLogicGroupDetailDrawing tmp = ((BomLogicGroupDetailDrawing)srcArray[i]);
              srcArray[i] = srcArray[j];
              srcArray[j] = tmp;
              i++;
              j--;
            }
          } while (i <= j);
          if (startPos < j)
          {
            QSortBomLogicGroupDetailDrawings(srcArray, startPos, j, bUseSPSorting);
          }
          if (i < endPos)
          {
            QSortBomLogicGroupDetailDrawings(srcArray, i, endPos, bUseSPSorting);
          }
        }

        /// <summary>
        /// Same scheme, keyed by m_myItem.strLexSort and always ranked with BomItem.SPSorting.
        /// </summary>
        public static void QSortBomLogicItems(System.Collections.ArrayList srcArray, int startPos, int endPos)
        {
          int i = startPos;
          int j = endPos;

          if (i >= j)
          {
            return;
          }

          var sortArrayMiddle = ((BomLogicItem)srcArray[(startPos + endPos) / 2]).m_myItem.strLexSort;
          do
          {
            while (BomItemIsLower(((BomLogicItem)srcArray[i]).m_myItem.strLexSort, sortArrayMiddle, BomItem.SPSorting) == 1) i++;
            while (BomItemIsLower(((BomLogicItem)srcArray[j]).m_myItem.strLexSort, sortArrayMiddle, BomItem.SPSorting) == -1) j--;
            if (i <= j)
            {
              BomLogicItem tmp = ((BomLogicItem)srcArray[i]);
              srcArray[i] = srcArray[j];
              srcArray[j] = tmp;
              i++;
              j--;
            }
          } while (i <= j);
          if (startPos < j)
          {
            QSortBomLogicItems(srcArray, startPos, j);
          }
          if (i < endPos)
          {
            QSortBomLogicItems(srcArray, i, endPos);
          }
        }

        /// <summary>
        /// bUseDSorting true picks BomItem.DSorting. swapItem is only scratch space for the
        /// exchange: on return it holds the last element moved, or is unchanged if no swap
        /// happened.
        /// </summary>
        public static void QSortBomItems(System.Collections.ArrayList srcArray, int startPos, int endPos, ref BomItem swapItem, bool bUseDSorting)
        {
          int i = startPos;
          int j = endPos;
          BomSorting sorting = BomItem.SPSorting;
          if (bUseDSorting)
          {
            sorting = BomItem.DSorting;
          }

          if (i >= j)
          {
            return;
          }

          var sortArrayMiddle = ((BomItem)srcArray[(startPos + endPos) / 2]).strLexSort;
          do
          {
            while (BomItemIsLower(((BomItem)srcArray[i]).strLexSort, sortArrayMiddle, sorting) == 1) i++;
            while (BomItemIsLower(((BomItem)srcArray[j]).strLexSort, sortArrayMiddle, sorting) == -1) j--;
            if (i <= j)
            {
              swapItem = ((BomItem)srcArray[i]);
              srcArray[i] = srcArray[j];
              srcArray[j] = swapItem;
              i++;
              j--;
            }
          } while (i <= j);
          if (startPos < j)
          {
            QSortBomItems(srcArray, startPos, j, ref swapItem, bUseDSorting);
          }
          if (i < endPos)
          {
            QSortBomItems(srcArray, i, endPos, ref swapItem, bUseDSorting);
          }
        }

        public static void QSortBomItems(BomItem[] srcArray, int startPos, int endPos, ref BomItem swapItem, bool bUseDSorting)
        {
          int i = startPos;
          int j = endPos;
          BomSorting sorting = BomItem.SPSorting;
          if (bUseDSorting)
          {
            sorting = BomItem.DSorting;
          }

          if (i >= j)
          {
            return;
          }

          var sortArrayMiddle = srcArray[(startPos + endPos) / 2].strLexSort;
          do
          {
            while (BomItemIsLower(srcArray[i].strLexSort, sortArrayMiddle, sorting) == 1) i++;
            while (BomItemIsLower(srcArray[j].strLexSort, sortArrayMiddle, sorting) == -1) j--;
            if (i <= j)
            {
              swapItem = srcArray[i];
              srcArray[i] = srcArray[j];
              srcArray[j] = swapItem;
              i++;
              j--;
            }
          } while (i <= j);
          if (startPos < j)
          {
            QSortBomItems(srcArray, startPos, j, ref swapItem, bUseDSorting);
          }
          if (i < endPos)
          {
            QSortBomItems(srcArray, i, endPos, ref swapItem, bUseDSorting);
          }
        }

        /// <summary>
        /// Orders assemblies by Name, ascending, with the natural-order string comparer; no sort
        /// settings are read.
        /// </summary>
        public static void QSortAssemblies(System.Collections.Generic.List<BomAssembly> srcArray, int startPos, int endPos, ref BomAssembly swapItem)
        {
          int i = startPos;
          int j = endPos;

          if (i >= j)
          {
            return;
          }

          var sortArrayMiddle = srcArray[(startPos + endPos) / 2].Name;
          do
          {
            while (isLower(srcArray[i].Name, sortArrayMiddle, true) == 1) i++;
            while (isLower(srcArray[j].Name, sortArrayMiddle, true) == -1) j--;
            if (i <= j)
            {
              swapItem = srcArray[i];
              srcArray[i] = srcArray[j];
              srcArray[j] = swapItem;
              i++;
              j--;
            }
          } while (i <= j);
          if (startPos < j)
          {
            QSortAssemblies(srcArray, startPos, j, ref swapItem);
          }
          if (i < endPos)
          {
            QSortAssemblies(srcArray, i, endPos, ref swapItem);
          }
        }

        public static void QSortMainParts(System.Collections.Generic.List<BomMainPart> srcArray, int startPos, int endPos, ref BomMainPart swapItem)
        {
          int i = startPos;
          int j = endPos;

          if (i >= j)
          {
            return;
          }

          var sortArrayMiddle = srcArray[(startPos + endPos) / 2].m_strMPLexSort;
          do
          {
            while (BomItemIsLower(srcArray[i].m_strMPLexSort, sortArrayMiddle, BomMainPart.MPSorting) == 1) i++;
            while (BomItemIsLower(srcArray[j].m_strMPLexSort, sortArrayMiddle, BomMainPart.MPSorting) == -1) j--;
            if (i <= j)
            {
              swapItem = srcArray[i];
              srcArray[i] = srcArray[j];
              srcArray[j] = swapItem;
              i++;
              j--;
            }
          } while (i <= j);
          if (startPos < j)
          {
            QSortMainParts(srcArray, startPos, j, ref swapItem);
          }
          if (i < endPos)
          {
            QSortMainParts(srcArray, i, endPos, ref swapItem);
          }
        }

        /// <summary>
        /// Cuts the last four characters (the length of ".xml") from the XmlDataSource setting and
        /// appends the process id and ".xml". Example: "BomData.xml" with process id 1234 gives the
        /// temp folder plus "BomData1234.xml". A setting shorter than four characters makes Remove
        /// throw.
        /// </summary>
        public static string GetProcessXMLFullPath()
        {
          string strRet = System.IO.Path.GetTempPath() + Properties.Settings.Default.XmlDataSource;
          strRet = strRet.Remove(strRet.Length - 4) + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + ".xml";
          return strRet;
        }

        /// <summary>
        /// Example: process id 1234 and index 2 give "grWmfTemp_1234_2.wmf" in the temp folder.
        /// </summary>
        public static string GetGrWmfTempFullPath(int nIndex)
        {
          string strRet = System.IO.Path.GetTempPath() + "grWmfTemp_" + System.Diagnostics.Process.GetCurrentProcess().Id.ToString() + "_" + nIndex.ToString() + ".wmf";
          return strRet;
        }

        /// <summary>
        /// Example: Left("ABCDE", 3) gives "ABC", and a length past the end returns the whole text.
        /// text may be null only when length is 0.
        /// </summary>
        public static string Left(string text, int length)
        {
          if (length < 0)
            throw new ArgumentOutOfRangeException("length", length, "length must be > 0");
          else if (length == 0 || text.Length == 0)
            return "";
          else if (text.Length <= length)
            return text;
          else
            return text.Substring(0, length);
        }

        /// <summary>
        /// Checks only that every character is a digit, '.' or ','. So "1.2,3" and the empty string
        /// return true, "-5" returns false, and null throws.
        /// </summary>
        public static bool IsNumeric(string str)
        {
          bool bRes = true;
          string strNumbers = "0123456789.,";
          for (int i = 0; i < str.Length; i++)
          {
            if (!strNumbers.Contains(str.Substring(i, 1)))
            {
              bRes = false;
              break;
            }
          }
          return bRes;
        }

        /// <summary>
        /// Example: mask 5 (binary 101) with nObj 2 tests 4 and returns true, while nObj 1 returns
        /// false. C# uses only the low five bits of an int shift count, so nObj 32 tests bit 0.
        /// </summary>
        public static bool IsItemPresent(int nVisibleItemsMask, int nObj)
        {
          return (nVisibleItemsMask & (1 << nObj)) != 0;
        }

        /// <summary>
        /// Replaces each "%%text(file,number)" or "%%text(number)" marker with the prompt from
        /// readPrompt(file, "PRP", number) and returns how many markers were replaced. The result
        /// is written to localizedString.
        /// </summary>
        public static int ReplacePrompts(string value, out string localizedString)
        {
          localizedString = value;

          // The file is not reset between markers, so a marker with only a number uses the file of
          // the last two-part marker before it.
          string file = "BOM";
          int nPromptsFound = 0;
          int posEnd = 0;
          int pos;
          do
          {
            pos = localizedString.IndexOf("%%text(", posEnd);
            if (pos != -1)
            {
              // With no closing parenthesis, posEnd becomes -1 and the loop ends, leaving that
              // marker and any later ones as they are.
              posEnd = localizedString.IndexOf(")", pos + 7);
              if ((posEnd != -1) && (posEnd - pos > 0))
              {
                string promptNumber = localizedString.Substring(pos + 7, posEnd - pos - 7);
                promptNumber.Trim();
                if (!string.IsNullOrWhiteSpace(promptNumber))
                {
                  string[] arrayPromptId = promptNumber.Split(',');
                  int prompt = -1;
                  if (arrayPromptId.Length == 2)
                  {
                    file = arrayPromptId[0];
                    int.TryParse(arrayPromptId[1], out prompt);
                  }
                  else
                    int.TryParse(arrayPromptId[0], out prompt);

                  // A number that is not positive or does not parse leaves the marker in place,
                  // and the search goes on from its closing parenthesis.
                  if (prompt > 0)
                  {
                    string text2Remp = DotNetRoots.DatabaseAccess.AstCrtlDb.Instance.readPrompt(file, "PRP", prompt);
                    string textInEileTempl = localizedString.Substring(pos, posEnd - pos + 1);
                    // Replace changes every copy of this exact marker at once, so repeats of it
                    // count once in the result.
                    localizedString = localizedString.Replace(textInEileTempl, text2Remp);
                    nPromptsFound++;
                    // Resuming after the inserted text keeps prompt text from being scanned for
                    // markers.
                    posEnd = pos + text2Remp.Length;
                  }
                }
              }
            }
            else
            {
              posEnd = -1;
            }
          } while (posEnd != -1);

          return nPromptsFound;
        }
        /// <summary>
        /// Sets attrText to "_ " + RunName + " _" from the DrawingIssueDate token when the lookup
        /// gives exactly one row. Otherwise it returns false and leaves the attribute as it was.
        /// </summary>
        internal static bool RenameDrawingIssueDate(ref System.Xml.XmlAttribute attrText)
        {
          bool bRetVal = false;
          DataRow[] row = BomDbAccess.GetTokenByKey("DrawingIssueDate");
          if ((attrText != null) && (row != null) && (row.Length == 1))
          {
            attrText.Value = "_ " + row[0]["RunName"] + " _";
            bRetVal = true;
          }
          return bRetVal;
        }
  }//Class
}//Namespace
