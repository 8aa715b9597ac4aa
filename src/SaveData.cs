/*
 * A serializable container for one player's progress whose arrays are allocated at fixed sizes on
 * construction. Indices must stay within those sizes, for example 0–249 for dnaUnlocks and 50 rows
 * by 10 columns for insights.
 */
using UnityEngine;

[System.Serializable]
public class SaveData
{
    public int stage = 0;
    public int tutorialCompleted = 0;
    public GameStats gameStats;
    public ChallengesProgression challengesProgression;
    public int dnaCurrency = 0;
    public int demoFinished = 0;
    public int gameVersion = 0;
    public VirusUnlock[] virusUnlocks = new VirusUnlock[4];
    public int[] dnaUnlocks = new int[250];
    public int[] npcUnlocks = new int[50];
    public float[] challenges = new float[100];
    public int[] quests = new int[50];
    public int[,] insights = new int[50, 10];
    public int[] neutralSkills = new int[250];
    public int[] artifacts = new int[50];
    public int[,] characters = new int[10, 10];
    public int[,] variants = new int[10, 10];


}
