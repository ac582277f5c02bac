MODULE CellData
    ! Parts of task T_ROB1 (stations 1 and 2).
    ! partdata: [procedure, description, tasks, valid stations mask, PLC code, image, advanced part]
    PERS partdata pdPartA := ["PartA","Part A","",1,1,"HOME:/parts/PartA.gif",""];
    PERS partdata pdPartB := ["PartB","Part B, two layers","",2,2,"","paTwoLayers"];
    PERS partdata pdPartBoth := ["PartBoth","Part for both robots","T_ROB1:T_ROB2",15,3,"",""];
    ! Its procedure PartOld does not exist.
    PERS partdata pdPartOld := ["PartOld","Old part","",3,4,"",""];

    PERS partadv paTwoLayers := ["Two layers",2];

    ! menudata: [description, image, procedure, valid stations mask, tasks, valid position
    !   (1 safe, 2 service, 3 both, 255 always), allowed after error, type (1 setup, 2 service),
    !   highest user level, block other tasks, PLC code]
    PERS menudata mdToolCheck := ["Check tool","","ToolCheck",3,"",255,FALSE,1,255,FALSE,0];
    ! Only at station 2: disabled while the robot is at station 1.
    PERS menudata mdCleanFixture2 := ["Clean fixture 2","","CleanFixture2",2,"",255,FALSE,1,255,FALSE,0];
    PERS menudata mdHomeAll := ["Move both robots home","","HomeAll",15,"T_ROB1:T_ROB2",1,FALSE,1,255,TRUE,0];
    PERS menudata mdServicePos1 := ["#text:OPTGAP_SERVICE","","ServicePos",3,"",255,FALSE,2,255,FALSE,0];
    ! Only at the service position: disabled while the robot is at the safe position.
    PERS menudata mdChangeTip := ["Change tip","","ChangeTip",3,"",2,FALSE,2,255,FALSE,0];

    ! menusetupflag: [done, menudata name, priority]
    PERS menusetupflag msfToolCheck := [FALSE,"mdToolCheck",1];

    ! Part procedures, beside their partdata.
    PROC PartA()
        TPWrite "Part A";
    ENDPROC

    PROC PartB()
        TPWrite "Part B";
    ENDPROC

    PROC PartBoth()
        TPWrite "Part for both robots, left";
    ENDPROC
ENDMODULE
