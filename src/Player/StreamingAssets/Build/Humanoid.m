<Root>
<Version>1</Version>
<Type>Humanoid</Type>
<Name>Humanoid</Name>
<Camera>5,0,15</Camera>
<Step Step="1" CameraAngle="0,15" Size="4" Description="build step 1">
<Part Num="1"><Type>Body</Type><Position>0,0,0</Position><From>0,2,0</From><To>0,0,0</To><Rotate>0,0,0</Rotate><Scale>1,1,1</Scale><Shows>1</Shows><Groups>1</Groups></Part>
</Step>
<Step Step="2" CameraAngle="45,20" Size="3" Description="build step 2">
<Part Num="2"><Type>Servo</Type><Position>-0.5,1,0</Position><From>-1.5,1,0</From><To>-0.5,1,0</To><Rotate>0,0,0</Rotate><Scale>1,1,1</Scale><Shows>1,2,3</Shows><Groups>1,2,3</Groups></Part>
<Part Num="3"><Type>Servo</Type><Position>0.5,1,0</Position><From>1.5,1,0</From><To>0.5,1,0</To><Rotate>0,0,0</Rotate><Scale>1,1,1</Scale><Shows>1,2,3</Shows><Groups>1,2,3</Groups></Part>
</Step>
<Step Step="3" CameraAngle="315,20" Size="3" Description="build step 3">
<Part Num="4"><Type>Arm</Type><Position>-1,0.5,0</Position><From>-2,0.5,0</From><To>-1,0.5,0</To><Rotate>0,0,0</Rotate><Scale>1,1,1</Scale><Shows>1,2,3,4,5</Shows><Groups>2,3,4,5</Groups></Part>
<Part Num="5"><Type>Arm</Type><Position>1,0.5,0</Position><From>2,0.5,0</From><To>1,0.5,0</To><Rotate>0,0,0</Rotate><Scale>1,1,1</Scale><Shows>1,2,3,4,5</Shows><Groups>2,3,4,5</Groups></Part>
</Step>
<Step Step="4" CameraAngle="0,30" Size="3.5" Description="build step 4">
<Part Num="6"><Type>Head</Type><Position>0,1.5,0</Position><From>0,3,0</From><To>0,1.5,0</To><Rotate>0,0,0</Rotate><Scale>1,1,1</Scale><Shows>1,2,3,4,5,6</Shows><Groups>1,6</Groups></Part>
</Step>
</Root>
