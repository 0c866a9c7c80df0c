// Placeholder (missing art): the game's unlit voxel shader is not part of this edition. The engine
// stand-in draws nothing; Shader.Find only reads the name declared here.
Shader "Cykel/VoxelUnlit"
{
}
