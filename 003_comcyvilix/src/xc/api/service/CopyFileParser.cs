/*
 * Reads a bulk-copy CSV and turns it into a table from file name to the list of keys that name
 * that file. On each line the first field is the key, and every later non-blank field is a file
 * name checked under the source folder. A missing CSV throws FileNotFoundException.
 */
using System;
using System.Collections;
using System.IO;

namespace com.cyvilix.xc.api.service
{
				public class CopyFileParser
				{
				public Hashtable ParseCSV(String sourceFolderPath, String path)
				{
								Hashtable csvTable = new Hashtable (100);
								String delimitedString = ",";
								char[] delimiter = delimitedString.ToCharArray ();
								String[] tmpTargetArray = null;
								String readLine = "";
								if (File.Exists (path))
								{
												using (StreamReader sr = File.OpenText (path)) {
																while ((readLine = sr.ReadLine ()) != null) {
																				tmpTargetArray = readLine.Split (delimiter);
    																			if (tmpTargetArray != null && tmpTargetArray.Length > 0) {
																								bool isKey = true;
																								bool isDir = false;
																								String fileKey = null;
																								// Example: the lines A,x.txt,y.txt and B,x.txt give
																								// x.txt mapped to [A, B] and y.txt to [A], if both
																								// files exist. A name repeated on one line adds the
																								// key twice.
																								foreach (String value in tmpTargetArray)
																								{
																												// Blank fields are skipped, but isKey is cleared
																												// after the first field either way, so a blank first
																												// field leaves fileKey null. Fields are used
																												// untrimmed, so a space after a comma stays part of
																												// the name.
																												if(value!=null && value.Trim().Length>0){
																																if (isKey){
																																				fileKey = value;
																																}else if(!isDir){

																																				String file = sourceFolderPath + Path.DirectorySeparatorChar + value;
																																				// A name whose file does not exist under the source
																																				// folder is left out of the table.
																																				if (!File.Exists (file)) {									
																																								String msgString = "WARNING - Error parsing CSV file. File, " + file + ", does not exists. This file will be ignored  for this bulk upload process. ";															
																																} else if (csvTable.ContainsKey(value)) {															
																																				ArrayList list = csvTable[value] as ArrayList;
																																				list.Add(fileKey);													
																																}else{
																																				ArrayList list = new ArrayList ();
																																				list.Add (fileKey);
																																				csvTable.Add (value, list);																									
																																}
																												}
																								}
																								isKey = false;
																				}
																}
												}
								} 													
								} else {
												throw new FileNotFoundException("File, " + path + ", not found. ");
								}

								return csvTable;

				}
				}
}
