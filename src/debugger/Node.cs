/*
 * A bare record of public fields with no logic: numbers, strings, a string array and one Transform
 * reference.
 */
using UnityEngine;

// 电机节点信息，来自机器人定义文件
public class Node {
    public int id;
    public string nodeName;
    public string motorLabName;
    public string[] boneName;
    public string axis;
    public string controlReverse;
    public int oriA;
    public int minA;
    public int maxA;
    public Transform axisTransform;
}
